/*
 * Drops a VermineGlue where its parent Vermine dies. _Ready first loads weapon 14's scene from
 * WeaponRepository, then resolves the parent and connects to its MobDied signal. The first death
 * creates weapon 14 as VermineGlue, moves it to the parent's global position and adds it to the
 * level's DropableContainer. _ExitTree disconnects the handler.
 */
using Godot;
using System;

public partial class VermineGlueComponent : Node2D
{
    private const int VermineGlueWeaponId = 14;

    private PackedScene _vermineGlueScene;
    private Vermine _parentVermine;
    private bool _hasDropped = false;

    public override void _Ready()
    {
        // Throws in _Ready if the repository returns no scene for id 14, so a missing weapon fails
        // when the Vermine spawns rather than when it dies.
        _vermineGlueScene = WeaponRepository.Instance.LoadWeapon(VermineGlueWeaponId) ?? throw new ArgumentNullException("VermineGlue scene not found in WeaponRepository");
        _parentVermine = GetParent<Vermine>();
        if (_parentVermine == null)
        {
            throw new Exception("VermineGlueComponent must be a child of a Vermine node");
        }

        var error = _parentVermine.Connect(Vermine.SignalName.MobDied, Callable.From<Vermine>(OnVermineDied));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting MobDied signal: {error}");
        }
    }

    private void OnVermineDied(Vermine vermine)
    {
        if (_hasDropped) return;
        // Latched before dropping, so any later MobDied emission returns early and at most one
        // glue is placed.
        _hasDropped = true;

        DropGlue();
    }

    private void DropGlue()
    {
        var vermineGlue = WeaponRepository.Instance.GetWeaponInstance(VermineGlueWeaponId) as VermineGlue;
        vermineGlue.GlobalPosition = _parentVermine.GlobalPosition;

        // The absolute path assumes a scene root named Level that has a DropableContainer child.
        var dropableContainer = GetNode<Node2D>("/root/Level/DropableContainer") ?? throw new ArgumentNullException("DropableContainer not found");
        dropableContainer.AddChild(vermineGlue);
    }

    public override void _ExitTree()
    {
        if (_parentVermine != null)
        {
            _parentVermine.Disconnect(Vermine.SignalName.MobDied, Callable.From<Vermine>(OnVermineDied));
        }
    }
}
