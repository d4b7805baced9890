using Godot;

public partial class WeaponPart : Node2D
{
    private AnimatedSprite2D _animatedSprite;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        _animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D") ?? throw new System.ArgumentNullException("Error animated sprite 2D not found");
    }

    /// <summary>
    /// Méthode pour modifier l'image de l'arme sans jouer l'animation
    /// </summary>
    /// <param name="frame"></param>
    public void SetWeaponFrame( int frame )
    {
        // Only the shown frame changes; playback is not started.
        _animatedSprite.Frame = frame;
    }

    #region Signal Callback

    private void OnAnimationPlayerAnimationFinished(StringName animName)
    {
        // Any finished animation frees the whole weapon part, whatever its name.
        QueueFree();
    }

    #endregion
}
