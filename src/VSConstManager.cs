/*
 * Holds shared game enums and a lookup from item quality to display colour. QualityColors has one
 * entry for each Quality value, so indexing it with any Quality succeeds; a new tier needs its
 * colour added here too. This DamageType is a separate enum from DamageManager.DamageType and has
 * different members.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class VSConstManager : Node
{
    public static readonly Dictionary<Quality, Color> QualityColors = new()
    {
        {Quality.Basic, Godot.Colors.DarkGray },
        {Quality.Refined, Godot.Colors.Aqua },
        {Quality.Rare, Godot.Colors.CornflowerBlue },
        {Quality.Elite, Godot.Colors.Crimson },
        {Quality.Super, Godot.Colors.WebPurple },
        {Quality.Legendary, Godot.Colors.Beige },
        {Quality.Ultimate, Godot.Colors.Red },
    };
    public enum Quality {
        Basic,
        Refined,
        Rare,
        Elite,
        Super,
        Legendary,
        Ultimate,        
    }
    public enum WeaponStat
    {
        Ammo,
        Range, 
        Speed,
        LifeTime,
        Dammages,
        Health,
        Cooldown,
        Duration,
    }
    public enum DamageType
    {
        Physical,
        Electric, 
        Poison, 
    }
}
