/*
 * Fills a modal with one line per weapon that has dealt damage. The lines are sorted by damage,
 * highest first, and each shows the weapon's sprite frame, its damage and its share of the total.
 * _Ready caches the line container and the line scene. ShowModal rebuilds the list from
 * GameStatManager before showing the modal, so each opening shows the current figures.
 */
using System;
using System.Linq;
using Godot;

public partial class GameStatModal : BasicModal
{
    private VBoxContainer _weaponStatisticContainer;
    private PackedScene _weaponStatisticLineScene;

    public override void _Ready()
    {
        base._Ready();

        _weaponStatisticContainer =
            GetNode<VBoxContainer>("VBoxContainer")
            ?? throw new NullReferenceException("HBoxContainer not found at 'HBoxContainer'");

        _weaponStatisticLineScene =
            GD.Load<PackedScene>("res://scenes/weapon_statistic_line_container.tscn")
            ?? throw new NullReferenceException("weapon_statistic_line_container.tscn not found");
    }

    public void PopulateWeaponStatistics()
    {
        // Only WeaponStatisticLineContainer children are removed; any other child of the container
        // stays. QueueFree frees them at the end of the frame, so the old lines are still children
        // while the new ones are added.
        foreach (var child in _weaponStatisticContainer.GetChildren())
        {
            if (child is WeaponStatisticLineContainer weaponStatisticLineContainer)
            {
                weaponStatisticLineContainer.QueueFree();
            }
        }

        // get values
        var weaponIndices = GameStatManager.Instance.GetAllWeaponIndices();

        // With no weapons, the old lines are still cleared and the list stays empty.
        if (weaponIndices == null || !weaponIndices.Any())
        {
            return;
        }

        // Weapons whose damage is not above zero are dropped here, so they get no line and add
        // nothing to the total.
        var weaponStats = weaponIndices
            .Select(weaponId => new
            {
                WeaponId = weaponId,
                Damages = GameStatManager.Instance.GetDamages(weaponId)
            })
            .Where(w => w.Damages > 0)
            .ToList();
        var totalDamages = weaponStats.Sum(w => w.Damages);
        var sortedWeapons = weaponStats
            .OrderByDescending(w => w.Damages)
            .ToList();

        foreach (var item in sortedWeapons)
        {
            var weaponId = item.WeaponId;
            var damages = item.Damages;
            // Share of the total as a percentage; for example, damages of 70 and 30 give a total
            // of 100, so the lines read 70% and then 30%.
            var percentageOfTotal = totalDamages > 0 ? (float)damages / totalDamages * 100 : 0;
            var weaponSpriteFrameId = WeaponRepository.Instance.GetSpriteFrameIdFromWeaponId(weaponId);

            // add element
            var weaponStatisticLineContainer =
                _weaponStatisticLineScene.Instantiate<WeaponStatisticLineContainer>()
                ?? throw new NullReferenceException("Failed to instantiate WeaponStatisticLineContainer");
            _weaponStatisticContainer.AddChild(weaponStatisticLineContainer);
            weaponStatisticLineContainer.UpdateWeaponStatisticLine(weaponSpriteFrameId, damages, percentageOfTotal);
        }
    }

    public override void ShowModal()
    {
        // Rebuilt first so the modal never appears with the previous opening's lines.
        PopulateWeaponStatistics();

        base.ShowModal();
    }
}
