/*
 * Drives a 2D camera's zoom and panning. Zoom requests from UI buttons and input actions all pass
 * through SetZoomLevel, which clamps the target and tweens the camera's zoom toward it. On mobile,
 * touch drags pan the camera; on desktop, the mouse near a screen edge scrolls it. Both panning
 * paths divide movement by the zoom target and then clamp the position to bounds that
 * CalculateCameraBounds must set first; until then the bounds are zero and pin the camera at the
 * origin.
 */
using Godot;

public partial class CameraVS : Camera2D
{
    private bool _isScreenTouchDrafting = false;
    private InputEventScreenTouch _previousEvent;
    /// <summary>
    /// Screen position of the previous touch or drag event, or null when no finger is down, so each
    /// drag moves by the step since the last event.
    /// </summary>
    private Vector2? _lastTapPosition = null;  
    [Export]
    public float MinZoom { get; set; } = 0.5f;
    [Export]
    public float MaxZoom { get; set; } = 1.5f;
    [Export]
    public float ZoomFactor { get; set; } = 0.1f; 
    [Export]
    public float ZoomDuration { get; set; } = 0.2f;
    [Export]
    public float EdgeScrollThreshold { get; set; } = 20f;
    [Export]
    public float EdgeScrollSpeed { get; set; } = 300f;

    private static readonly float[] ZoomLevels = { 0.5f, 1.0f, 1.5f, 2.0f };
    /// <summary>
    /// Zoom target. It changes at once, while the camera's own zoom catches up over ZoomDuration.
    /// </summary>
    private float _zoomLevel;
    private UIControl _uiControl;
    private Vector2 _cameraBoundsMin;
    private Vector2 _cameraBoundsMax;
    private bool _isMobilePlatform;
    private bool _isDesktopPlatform;
    public override void _Ready()
    {
        _uiControl = GetNode<UIControl>("/root/Level/CanvasLayer/UIControl") ?? throw new System.ArgumentNullException("Error ui control null");
        _uiControl.ZoomIn += OnZoomIn;
        _uiControl.ZoomOut += OnZoomOut;
        // This runs before the zoom bonus below, so this first clamp still uses the unboosted
        // MaxZoom.
        SetZoomLevel(0.6f);
        MaxZoom =  EquipmentManager.Instance.ApplyZoomBonus(MaxZoom);
        string platform = OS.GetName();
        // Platforms matching neither check get no touch panning and no edge scrolling, but
        // keyboard zoom actions still work.
        _isMobilePlatform = platform == "Android" || platform == "iOS";
        _isDesktopPlatform = platform == "Windows" || platform == "Linux" || platform == "macOS";
    } 
    private void OnZoomIn()
    {
        SetZoomLevel(_zoomLevel+ZoomFactor);
    }

    private void OnZoomOut()
    {
        SetZoomLevel(_zoomLevel - ZoomFactor);
    }
    private void SetZoomLevel(float value)
    {
        // Every zoom request, whether from a button or an input action, goes through this clamp.
        // Steps past a limit stop at MinZoom or MaxZoom.
        _zoomLevel = Mathf.Clamp(value, MinZoom, MaxZoom);
        var tween = CreateTween();
        tween.SetLoops(1);
        tween.TweenProperty(this, "zoom", new Vector2(_zoomLevel, _zoomLevel), ZoomDuration)
            .SetTrans(Tween.TransitionType.Sine)
            .SetEase(Tween.EaseType.Out);
        tween.Play();
    }
    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event.IsActionPressed("zoom_in"))
        {
            SetZoomLevel(_zoomLevel + ZoomFactor);
        }
        if (@event.IsActionPressed("zoom_out"))
        {
            SetZoomLevel(_zoomLevel - ZoomFactor);
        }
    }

    public override void _Process(double delta)
    {
        if (_isDesktopPlatform)
        {
            HandleEdgeScrolling((float)delta);
        }
    }
    public override void _Input(InputEvent @event)
    {
        if (!_isMobilePlatform)
            return;
        if (@event is InputEventScreenDrag inputEventScreenDrag)
        {
            _isScreenTouchDrafting = true;
            if (_lastTapPosition == null)
            {
                _lastTapPosition = inputEventScreenDrag.Position;
            }

            // Moves opposite the finger, scaled to world units. A finger moving from x=100 to x=70
            // at zoom 1.5 gives (100-70)/1.5 = 20, so the camera moves 20 units right and the
            // content follows the finger.
            Position += ((Vector2)_lastTapPosition - inputEventScreenDrag.Position) / _zoomLevel;
            _lastTapPosition = inputEventScreenDrag.Position;
            ClampCameraPosition();
        }
        else if (@event is InputEventScreenTouch inputEventScreenTouch)
        {
            if (inputEventScreenTouch.Pressed == false)
            {
                _isScreenTouchDrafting = false;
                _lastTapPosition = null;
            }
            else
            {
                // Seeds the start point on touch-down so the first drag step measures from where
                // the finger landed.
                _lastTapPosition = inputEventScreenTouch.Position;
            }
        }
    }

    private void HandleEdgeScrolling(float delta)
    {
        var viewport = GetViewport();
        if (viewport == null) return;

        Vector2 mouseGlobal = viewport.GetMousePosition();
        // A cursor over the UI does not scroll the camera, even at the screen edge.
        if (_uiControl != null && _uiControl.IsMouseOverUI(mouseGlobal))
        {
            return;
        }

        Vector2 size = viewport.GetVisibleRect().Size;

        Vector2 edgeMove = Vector2.Zero;
        if (mouseGlobal.X < EdgeScrollThreshold)
            edgeMove.X = -1f;
        else if (mouseGlobal.X > (size.X - EdgeScrollThreshold))
            edgeMove.X = 1f;

        if (mouseGlobal.Y < EdgeScrollThreshold)
            edgeMove.Y = -1f;
        else if (mouseGlobal.Y > (size.Y - EdgeScrollThreshold))
            edgeMove.Y = 1f;

        if (edgeMove != Vector2.Zero)
        {
            if (edgeMove.Length() > 1f)
            {
                // In a corner, (1,1) has length about 1.414. Normalizing it keeps diagonal
                // scrolling at the same speed as straight scrolling.
                edgeMove = edgeMove.Normalized();
            }

            // At speed 300, delta 0.016 and zoom 0.5, one frame moves 300*0.016/0.5 = 9.6 units.
            Position += (edgeMove * EdgeScrollSpeed * delta) / _zoomLevel;
            ClampCameraPosition();
        }
    }

    public void CenterCamera(TileMapContainer backgroundTilemap)
    {
        Position = backgroundTilemap.GetCenter();
    }

    private void ClampCameraPosition()
    {
        Position = new Vector2(
            Mathf.Clamp(Position.X, _cameraBoundsMin.X, _cameraBoundsMax.X),
            Mathf.Clamp(Position.Y, _cameraBoundsMin.Y, _cameraBoundsMax.Y)
        );
    }

    public void CalculateCameraBounds(Vector2I groundDimensions)
    {
        _cameraBoundsMin = new Vector2I(0, 0);
        // The bounds take the ground dimensions as-is, so they must be in the same units as
        // Position.
        _cameraBoundsMax = groundDimensions;
    }
}
