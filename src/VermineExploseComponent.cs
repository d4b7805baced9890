/*
 * Drops a VermineBombe where its parent Vermine dies. _Ready resolves the parent and connects to
 * its MobDied signal. The first death fetches weapon 13 from WeaponRepository, places it at the
 * parent's global position and adds it under the level's WeaponManager. _ExitTree disconnects the
 * handler.
 */
using Godot;
using System;

public partial class VermineExploseComponent : Node2D
{
    private const int VermineBombeWeaponId = 13;

    private PackedScene _vermineBombeScene;
    private Vermine _parentVermine;
    /// <summary>
    /// Set on the first death so that a repeated MobDied emission returns early and no second bomb
    /// is dropped.
    /// </summary>
    private bool _hasExploded = false;

    public override void _Ready()
    {
        // The component must sit directly under a Vermine, or _Ready throws.
        _parentVermine = GetParent<Vermine>();
        if (_parentVermine == null)
        {
            throw new Exception("VermineExploseComponent must be a child of a Vermine node");
        }

        var error = _parentVermine.Connect(Vermine.SignalName.MobDied, Callable.From<Vermine>(OnVermineDied));
        if (error != Error.Ok)
        {
            throw new ArgumentException($"Error connecting MobDied signal: {error}");
        }
    }

    private void OnVermineDied(Vermine vermine)
    {
        if (_hasExploded) return;
        _hasExploded = true;

        DropBombe();
    }

    private void DropBombe()
    {
        var vermineBombe = WeaponRepository.Instance.GetWeaponInstance(VermineBombeWeaponId) as VermineBombe;
        // The position is set before AddChild, so the bomb enters the tree already at the death
        // spot.
        vermineBombe.GlobalPosition = _parentVermine.GlobalPosition;

        var weaponManager = GetNode<WeaponManager>("/root/Level/WeaponManager") ?? throw new ArgumentNullException("DropableContainer not found");
        weaponManager.AddChild(vermineBombe);
    }

    public override void _ExitTree()
    {
        if (_parentVermine != null)
        {
            _parentVermine.Disconnect(Vermine.SignalName.MobDied, Callable.From<Vermine>(OnVermineDied));
        }
    }
}
