using Godot;

[ScriptPath("res://scenes/levels/WeaponCursor.cs")]
public partial class WeaponCursor : AnimatedSprite2D
{
    private WeaponManager _weaponManager;
    /// <summary>
    /// -1 stands until _Ready reads the current slot.
    /// </summary>
    private int _lastWeaponSlot = -1;

    public override void _Ready()
    {
        // Remove weapon cursor if on Android/mobile
        if (OS.GetName() == "Android")
        {
            // QueueFree only schedules removal at the end of the frame, so the rest of _Ready
            // still runs on Android.
            QueueFree();
        }
        
        // Absolute path, so the cursor only works in a scene whose root child is named Level with
        // a WeaponManager under it.
        _weaponManager = GetNode<WeaponManager>("/root/Level/WeaponManager")
            ?? throw new System.Exception("WeaponManager not found at '/root/Level/WeaponManager'");
        
        // Set initial animation if there's an animation
        if (SpriteFrames != null && string.IsNullOrEmpty(Animation))
        {
            // Runs only when no animation was chosen in the editor; the first one is taken so
            // Frame has an animation to index into.
            var animationNames = SpriteFrames.GetAnimationNames();
            if (animationNames.Length > 0)
                Animation = animationNames[0];
        }
        
        // Set initial weapon sprite frame
        _lastWeaponSlot = _weaponManager.GetCurrentWeaponSlot();
        UpdateSpriteFrame();
    }

    public override void _Process(double delta)
    {
        // Update cursor position to follow mouse
        UpdateCursorPosition();
        
        // Update sprite frame when weapon changes
        var currentWeaponSlot = _weaponManager.GetCurrentWeaponSlot();
        // Frame is reassigned only on a weapon switch, not every tick.
        if (currentWeaponSlot != _lastWeaponSlot)
        {
            _lastWeaponSlot = currentWeaponSlot;
            UpdateSpriteFrame();
        }
    }

    private void UpdateCursorPosition()
    {
        // Get mouse position in global coordinates
        var mousePos = GetGlobalMousePosition();
        
        // The parent must be a Node2D to use ToLocal
        var parent2D = GetParent<Node2D>();
        if (parent2D != null)
        {
            // Convert to parent's local coordinates
            var localMousePos = parent2D.ToLocal(mousePos);
            
            // Center cursor on tile using GameManager
            var centeredPos = GameManager.CenterOnTile(localMousePos);
            
            // Set cursor position
            if (SpriteFrames != null && 
                !string.IsNullOrEmpty(Animation) && 
                SpriteFrames.GetFrameCount(Animation) > 0)
            {
                var spriteTexture = SpriteFrames.GetFrameTexture(Animation, Frame);
                if (spriteTexture != null)
                {
                    Position = centeredPos;
                }
                else
                {
                    Position = centeredPos;
                }
            }
            else
            {
                Position = centeredPos;
            }
        }
    }

    /// <summary>
    /// The weapon is shown purely by frame index, so the frames of the current animation must be
    /// ordered to match what GetCurrentWeaponSpriteFrame returns.
    /// </summary>
    private void UpdateSpriteFrame()
    {
        if (_weaponManager == null)
            return;

        Frame = _weaponManager.GetCurrentWeaponSpriteFrame();
    }
}
