using Godot;

// Service responsible for cursor management including menu navigation and weapon targeting.
//
// Attached as an Autoload named "CursorManager".
//
// It can be accessed in this way or through GetNode<CursorManager>("/root/CursorManager") from any node in the tree after the _Ready() call.
public partial class CursorManager : Node
{
    // File path for the navigation cursor image
    private const string NavigationCursorPath = "res://assets/cursor/cursor.png";
    
    // Navigation cursor texture
    private Texture2D _navigationCursor;
    
    // Weapon cursor AnimatedSprite2D
    private AnimatedSprite2D _weaponCursor;

    // Singleton instance for global access to the cursor manager.
    public static CursorManager Instance { get; private set; }

    /// <summary>
    /// Instance is only set here, so callers must wait until this autoload is ready.
    /// </summary>
    public override void _Ready()
    {
        Instance = this;
        
        // Load the navigation cursor
        _navigationCursor = GD.Load<Texture2D>(NavigationCursorPath);
        
        // A failed load is only logged; SetNavigationCursor checks for null again and skips
        // setting the cursor.
        if (_navigationCursor == null)
        {
            GD.PrintErr("CursorManager: Failed to load navigation cursor from res://assets/cursor/cursor.png");
        }
    }

    /// <summary>
    /// Sets the cursor to the navigation cursor for menu interaction.
    /// This cursor shape is used when the player is interacting with UI elements.
    /// On Android devices, this method does nothing as mobile devices don't need custom cursors.
    /// </summary>
    public void SetNavigationCursor()
    {
        // Skip setting cursor on mobile platforms
        if (OS.GetName() == "Android")
        {
            return;
        }
        
        if (_navigationCursor == null)
        {
            GD.PrintErr("CursorManager: Navigation cursor is null. Cannot set cursor.");
            return;
        }
        
        // Set the navigation cursor shape with the image
        Input.SetCustomMouseCursor(
            _navigationCursor,
            Input.CursorShape.Arrow,
            Vector2.Zero
        );
    }
}
