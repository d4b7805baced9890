/*
 * Plays the credits animation on load and, when that animation finishes, switches to the main menu
 * scene through GameManager.
 */
using Godot;

public partial class Credits : Node2D
{
    AnimationPlayer _animationPlayer;
    public override void _Ready()
    {
        _animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
        _animationPlayer.AnimationFinished += OnAnimationFinished;
        _animationPlayer.Play("credits");
    }

    private void OnAnimationFinished(StringName animName)
    {
        // Other animations finishing on this player are ignored.
        if(animName == "credits")
        {
           EndCredits();
        }
    }

    public void EndCredits()
    {
        GameManager.Instance.GotoScene("res://scenes/main_menu.tscn");
    }
}
