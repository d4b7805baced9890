/*
 * Scrolls a Camera2D vertically over a world-map texture. On ready it gathers the LevelIndicator
 * children of the map's container, sorted by LevelId, and computes bounds. The vertical range runs
 * from the indicator for the player's current level to the indicator with the lowest LevelId,
 * widened by half the zoomed visible height. Desktop scrolls when the mouse is near the top or
 * bottom edge, and mobile pans by screen drag. Those paths and the public SetPosition,
 * MoveToBottom and RefreshBounds all end in ClampCameraPosition, which recomputes the bounds
 * before clamping Y.
 */
using Godot;
using System;
using System.Linq;

/// <summary>
/// 处理关卡地图相机的控制逻辑
/// 支持桌面和移动平台的平台化输入
/// 限制相机在世界地图边界内
/// </summary>
public partial class CameraMainMap : Camera2D
{
    /// <summary>
    /// The threshold is in viewport pixels and is compared with the mouse position. The speed is
    /// divided by Zoom.Y when applied, so the on-screen scroll rate does not change with zoom.
    /// </summary>
    [Export] public float EdgeScrollThreshold { get; set; } = 20;  // 距离边缘多远开始滚动
    [Export] public float EdgeScrollSpeed { get; set; } = 300;     // 边缘滚动速度

    // 相机拖动状态
    private bool _isScreenTouchDrafting = false;
    
    // 上一次触摸位置
    private Vector2? _lastTapPosition = null;

    // 世界地图节点及尺寸
    private TextureRect _worldMap;
    private Vector2 _worldMapSize;

    // 相机边界（缩放后）
    private Vector2 _cameraBoundsMin;
    private Vector2 _cameraBoundsMax;

    // 关卡指示器管理
    private Node2D _levelButtonContainer;
    /// <summary>
    /// Kept sorted ascending by LevelId, so index 0 is the lowest-numbered indicator, which GetMaxY
    /// and the last fallback in GetUnlockedMinY rely on.
    /// </summary>
    private System.Collections.Generic.List<LevelIndicator> _levelIndicators 
        = new System.Collections.Generic.List<LevelIndicator>();
    
    // 平台状态
    private bool _isMobilePlatform;
    private bool _isDesktopPlatform;

    public override void _Ready()
    {
        // 获取世界地图节点
        _worldMap = GetNode<TextureRect>("../WorldMapTextureRect")
            ?? throw new ArgumentNullException("_worldMap", "WorldMapTextureRect node not found");
        
        // 获取关卡指示器容器（现在是 WorldMapTextureRect 的子节点）
        _levelButtonContainer = GetNode<Node2D>("../WorldMapTextureRect/LevelButtonContainer")
            ?? throw new ArgumentNullException("_levelButtonContainer", "LevelButtonContainer node not found under WorldMapTextureRect");

        // 收集所有关卡指示器
        CollectLevelIndicators();

        // The bounds read the indicator list, so the indicators must be collected first.
        CalculateCameraBounds();
        
        // 缓存平台状态
        _isMobilePlatform = GameManager.IsMobilePlatform;
        _isDesktopPlatform = GameManager.IsDesktopPlatform;
    }
    
    private void CollectLevelIndicators()
    {
        _levelIndicators.Clear();

        foreach (var child in _levelButtonContainer.GetChildren(false))
        {
            if (child is LevelIndicator levelIndicator)
            {
                _levelIndicators.Add(levelIndicator);
            }
        }

        _levelIndicators = _levelIndicators.OrderBy(li => li.LevelId).ToList();
    }

    private LevelIndicator GetLevelIndicator(int levelId)
    {
        return _levelIndicators.FirstOrDefault(li => li.LevelId == levelId);
    }
    
    /// <summary>
    /// Returns the Y of the indicator matching the player's level. Failing that, it uses the
    /// highest LevelId at or below that level, and then the lowest LevelId. With indicators 1, 2, 4
    /// and 7 and player level 5, indicator 4 is used. An absent PlayerInfoManager counts as level
    /// 0.
    /// </summary>
    private float GetUnlockedMinY()
    {
        if (_levelIndicators.Count == 0)
            return 0;
        
        // 获取玩家当前解锁的最高关卡
        int playerLevel = PlayerInfoManager.Instance?.Level ?? 0;
        
        // 优先返回玩家当前关卡的 Y 坐标（即能到达的最高处）
        var currentLevelIndicator = GetLevelIndicator(playerLevel);
        if (currentLevelIndicator != null)
            return currentLevelIndicator.GlobalPosition.Y;

        // 如果玩家当前关卡指示器不存在，则找小于等于该等级的指示器中最高的
        var fallbackIndicator = _levelIndicators
            .Where(li => li.LevelId <= playerLevel)
            .OrderByDescending(li => li.LevelId)
            .FirstOrDefault();
        
        if (fallbackIndicator != null)
            return fallbackIndicator.GlobalPosition.Y;

        // 最后兜底：返回第一个指示器（LevelId 最小的）的 Y 坐标
        return _levelIndicators[0].GlobalPosition.Y;
    }

    /// <summary>
    /// With no indicators, the scaled map height is used instead.
    /// </summary>
    private float GetMaxY()
    {
        if (_levelIndicators.Count == 0)
            return _worldMapSize.Y * _worldMap.Scale.Y;

        return _levelIndicators[0].GlobalPosition.Y;
    }
    
    private void CalculateCameraBounds()
    {
        _worldMapSize = _worldMap.Size;
        
        var viewportSize = GetViewport().GetVisibleRect().Size;
        // For example, a 720x1280 viewport at zoom (2,2) shows 360x640 world units, so minX is 180
        // and, on a 1000-wide map at scale 1, maxX is 820.
        var zoomedVisibleSize = viewportSize / Zoom;

        // 相机水平边界：
        // 最左侧：相机中心距离 = 可视宽度/2（可见区域左边界对齐地图左侧）
        // 最右侧：相机中心距离 = 地图宽度 - 可视宽度/2（可见区域右边界对齐地图右侧）
        float minX = zoomedVisibleSize.X / 2;
        float maxX = _worldMapSize.X * _worldMap.Scale.X - zoomedVisibleSize.X / 2;

        // 垂直边界：最上面的已解锁玩家关卡 和 最下面的关卡（缩放后）
        float minY = GetUnlockedMinY();
        float maxY = GetMaxY();
        
        // 相机上下限制：最上面关卡不能超出可视区域顶部，最下面关卡不能超出可视区域底部
        // 相机中心 = 关卡 Y - 可视高度/2 时，关卡在可视区域顶部；相机中心 = 关卡 Y + 可视高度/2 时，关卡在可视区域底部
        float minCameraY = minY - zoomedVisibleSize.Y / 2;
        // For example, with minY 200, maxY 3000 and a visible height of 640, the camera centre may
        // range from -120 to 3320.
        float maxCameraY = maxY + zoomedVisibleSize.Y / 2;

        _cameraBoundsMin = new Vector2(minX, minCameraY);
        _cameraBoundsMax = new Vector2(maxX, maxCameraY);

        // 防止边界无效
        if (_cameraBoundsMin.X >= _cameraBoundsMax.X)
        {
            _cameraBoundsMin.X = _cameraBoundsMax.X = _worldMapSize.X / 2;
        }
        if (_cameraBoundsMin.Y >= _cameraBoundsMax.Y)
        {
            _cameraBoundsMin.Y = _cameraBoundsMax.Y = (minY + maxY) / 2;
        }
    }
    
    /// <summary>
    /// Recomputing on every call lets changes in zoom, viewport size or player level take effect
    /// without an explicit refresh.
    /// </summary>
    private void ClampCameraPosition()
    {
        CalculateCameraBounds();
        Position = new Vector2(
            Position.X, // X坐标不变
            Mathf.Clamp(Position.Y, _cameraBoundsMin.Y, _cameraBoundsMax.Y) // 仅约束Y坐标
        );
    }

    public override void _Process(double delta)
    {
        // 只有桌面平台支持边界滚动
        if (_isDesktopPlatform)
        {
            HandleEdgeScrolling((float)delta);
        }
    }
    
    // 处理屏幕边缘滚动（仅桌面）- 允许自由滚动，限制在可视区域内
    private void HandleEdgeScrolling(float delta)
    {
        var viewport = GetViewport();
        if (viewport == null) return;
        
        var mousePos = viewport.GetMousePosition();
        var viewportSize = viewport.GetVisibleRect().Size;
        
        Vector2 direction = Vector2.Zero;
        
        // 只处理上下滚动
        if (mousePos.Y < EdgeScrollThreshold)
            direction.Y = -1;
        else if (mousePos.Y > viewportSize.Y - EdgeScrollThreshold)
            direction.Y = 1;
        
        if (direction.Y != 0)
        {
            // For example, speed 300, a 0.016 s frame and zoom 2 move the camera 2.4 world units.
            Position += new Vector2(0, direction.Y * EdgeScrollSpeed * delta / Zoom.Y);
            ClampCameraPosition();
        }
    }

    // 处理用户输入 - 仅移动端（触摸和拖动）
    public override void _Input(InputEvent @event)
    {
        // 桌面平台不处理移动端拖动，留给边界滚动
        if (!_isMobilePlatform)
        {
            return;
        }
        
        // 移动端：处理触屏输入
        if (@event is InputEventScreenTouch touchEvent)
        {
            if (!touchEvent.Pressed && !_isScreenTouchDrafting)
            {
                // 如果是释放触屏事件而非按下屏幕拖拽时，清除标记状态
                _isScreenTouchDrafting = false;
            }
            // Presses and releases both reset the anchor, so a new drag measures from where this
            // touch began rather than where the last gesture ended.
            _lastTapPosition = touchEvent.Position;
        }
        else if (@event is InputEventScreenDrag dragEvent)
        {
            _isScreenTouchDrafting = true;
            if (!_lastTapPosition.HasValue)
            {
                _lastTapPosition = dragEvent.Position;
            }
            
            // 移动端拖动处理，考虑相机缩放
            // 触摸屏拖动的方向应该与拖动方向一致
            Vector2 moveDelta = (_lastTapPosition.Value - dragEvent.Position) / Zoom;
            
            Position += new Vector2(0, moveDelta.Y);
            
            // Advancing the anchor means each drag event applies only the increment since the
            // previous event.
            _lastTapPosition = dragEvent.Position;
            ClampCameraPosition();
        }
    }
    
    /// <summary>
    /// 外部调用：直接设置相机位置（供弹窗功能使用）
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        Position = position;
        ClampCameraPosition();
    }
    
    /// <summary>
    /// 外部调用：把地图滑动到最底部
    /// </summary>
    public void MoveToBottom()
    {
        CalculateCameraBounds();
        // X is kept and Y jumps to the largest allowed value.
        Position = new Vector2(Position.X, _cameraBoundsMax.Y);
        ClampCameraPosition();
    }
    
    /// <summary>
    /// 外部调用：刷新边界计算（关卡解锁后调用以更新可滚动范围）
    /// </summary>
    public void RefreshBounds()
    {
        CalculateCameraBounds();
        // Clamping right away pulls the camera back inside if the new range no longer contains it.
        ClampCameraPosition();
    }
}
