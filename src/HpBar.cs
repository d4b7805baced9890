/*
 * Shows the player's health as two colored bars that are scaled vertically, along with a count of
 * the mobs. Both bars scale from the full bar's scale as read in _Ready, and hp is read as a value
 * out of 100.
 */
using System;
using Godot;

public partial class HpBar : TextureRect
{
    private ColorRect _fullHpPanel;
    private ColorRect _hpMinusDotPanel;
    private MobManager _mobManager;
    private Label _enemiesCountLabel;

    private Vector2 _initialHpScale;

    public override void _Ready()
    {
        _fullHpPanel =
            GetNode<ColorRect>("HpBackgroundPanel/FullHpColorRect")
            ?? throw new ArgumentNullException("Error no full HP panel found");

        _hpMinusDotPanel =
            GetNode<ColorRect>("HpBackgroundPanel/HpMinusDotColorRect")
            ?? throw new ArgumentNullException("Error no HP minus DOT panel found");

        _enemiesCountLabel =
            GetNode<Label>("EnemiesCountLabel")
            ?? throw new ArgumentNullException("Error no enemies count label found");

        _mobManager =
            GetNode<MobManager>("/root/Level/MobManager")
            ?? throw new ArgumentNullException("Error MobManager not found");

        _initialHpScale = _fullHpPanel.Scale;

    }

    public void UpdateHpMinusDot(int hp, int dot)
    {
        // Health left once damage over time is taken off, clamped at zero: hp 80 and dot 30 give
        // 0.5, while hp 20 and dot 30 give 0.
        var multiplier = Math.Max(0f, (hp - dot) / 100f);

        _hpMinusDotPanel.Scale = new Vector2(_initialHpScale.X, _initialHpScale.Y * multiplier);
    }

    public void UpdateFullHp(int hp, int dot)
    {
        // The mob count is refreshed each time the full bar is updated.
        _enemiesCountLabel.Text = $"{_mobManager.GetMobsCount()}";

        // This value is not clamped, so an hp above 100 stretches the bar beyond its initial
        // height.
        var multiplier = hp / 100f;

        _fullHpPanel.Scale = new Vector2(_initialHpScale.X, _initialHpScale.Y * multiplier);
    }
}
