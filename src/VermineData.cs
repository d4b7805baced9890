/*
 * Plain settings holder for one vermin kind: its scene, optional stat overrides, extra component
 * names and sprite sheet location. TimeToHorny is nullable so it can stay unset.
 */
using Godot;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

public class VermineData
{
    public int ChildrenPerReproduction { get; set; } = 1;
    public PackedScene Scene { get; set; }
    public VermineStats OverrideStats { get; set; }
    public List<string> CustomComponents { get; set; } = new();
    public string Description { get; set; }
    public float HealthBarHeigth { get; set; }
    public string SpriteFile { get; set; } = "vermine_asset.png";
    public int SpriteLine { get; set; } = 0;
    public float? TimeToHorny { get; set; }
}
