/*
 * Two weapon data shapes. WeaponData holds an Id with level, quality and collected part count.
 * WeaponGenericData holds definition values: scene path, name, description, preview frame, damage,
 * range, lifetime, cooldown, ammo, speed and price.
 */
using System;

public class WeaponData
{
    public int Id { get; set; }
    public int Level { get; set; }
    public int Quality { get; set; }
    public int PartCollected { get; set; }

}

public class WeaponGenericData
{
    public int Id { get; set; }
    /// <summary>
    /// Holds a resource path string, not a loaded PackedScene.
    /// </summary>
    public string PackedScene { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int PreviewSpriteFrame { get; set; }
    public int BaseDamage { get; set; }
    public int Range { get; set; }
    public float LifeTime { get; set; }
    public float Cooldown { get; set; }
    public int Ammo { get; set; }
    public float Speed { get; set; }
    public int Price { get; set; }


}
