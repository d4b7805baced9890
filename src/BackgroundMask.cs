/*
 * Paints this tile layer as a mask over the area spanned by the Background_Ground layer's used
 * cells, using the Ground layer to decide where to paint. _Ready finds both sibling layers and
 * hands them to FillBackgroundLayer, which computes their bounding rectangle and passes it to
 * FillBackgroundWithGradients. That method first places the base atlas tile wherever Ground is
 * empty and TouchEmptyCell rejects the cell. It then chooses edge or corner gradient tiles for the
 * remaining cells from the base tiles just placed. All tiles come from source 0 of this layer's
 * tile set, and the gradient pass must follow the base pass because it reads this layer's own
 * cells.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class BackgroundMask : TileMapLayer
{
  /// <summary>
  /// Atlas coordinates of the plain fill tile. DetermineGradientTile also returns it to mean no
  /// gradient applies, so the caller skips any cell that yields it.
  /// </summary>
  private readonly Vector2I BASE_TILE = new Vector2I(0, 0);
  private readonly Vector2I INNER_TOP_LEFT = new Vector2I(0, 1); // Top Left gradient
  private readonly Vector2I INNER_TOP_RIGHT = new Vector2I(1, 1); // Top Right gradient
  private readonly Vector2I INNER_BOTTOM_LEFT = new Vector2I(1, 0); // Bottom Left gradient
  private readonly Vector2I INNER_BOTTOM_RIGHT = new Vector2I(2, 0); // Bottom Right gradient

  private readonly Vector2I GRADIENT_RIGHT = new Vector2I(1, 2); // Right Edge Gradient
  private readonly Vector2I GRADIENT_LEFT = new Vector2I(0, 2); // Left Edge Gradient
  private readonly Vector2I GRADIENT_BOTTOM = new Vector2I(2, 1); // Bottom Edge Gradient
  private readonly Vector2I GRADIENT_TOP = new Vector2I(2, 2); // Top Edge Gradient


  private TileMapLayer _backgroundGroundLayer;

  public override void _Ready()
  {
    // Both layers are looked up by fixed relative paths, so this node must share a parent with
    // nodes named Background_Ground and Ground.
    TileMapLayer backGroundLayer = GetNode<TileMapLayer>("../Background_Ground") ?? throw new ArgumentNullException("Error: Background_Ground tilemap layer not found");

    // Get the ground layer
    TileMapLayer groundLayer = GetNode<TileMapLayer>("../Ground") ?? throw new ArgumentNullException("Error: Ground tilemap layer not found");

    FillBackgroundLayer(backGroundLayer, groundLayer);
  }

  private void FillBackgroundLayer(TileMapLayer backGroundLayer, TileMapLayer groundLayer)
  {
    // Bounds come from the used cells of Background_Ground, not Ground. An empty layer throws,
    // since CalculateBounds needs at least one cell to replace its int.MaxValue and int.MinValue
    // seeds.
    Godot.Collections.Array<Vector2I> usedCells = backGroundLayer.GetUsedCells();
    if (usedCells.Count == 0)
    {
      throw new ArgumentException("BackgroundMask: No used cells found in Ground layer!");
    }
    else
    {
      // Calculate the bounds
      Rect2I bounds = CalculateBounds(usedCells);
      FillBackgroundWithGradients(bounds, groundLayer);
    }
  }

  private Rect2I CalculateBounds(Godot.Collections.Array<Vector2I> usedCells)
  {
    int minx = int.MaxValue, maxx = int.MinValue;
    int miny = int.MaxValue, maxy = int.MinValue;
    foreach (var cell in usedCells)
    {
      minx = Math.Min(minx, cell.X);
      maxx = Math.Max(maxx, cell.X);
      miny = Math.Min(miny, cell.Y);
      maxy = Math.Max(maxy, cell.Y);
    }
    // The size is inclusive, hence the +1: cells (2,3) and (5,1) give position (2,1) and size
    // (4,3).
    return new Rect2I(minx, miny, maxx - minx + 1, maxy - miny + 1);
  }

  private void FillBackgroundWithGradients(Rect2I bounds, TileMapLayer ground)
  {
    // First pass: Fill entire background
    var emptyCells = new List<Vector2I>();
    for (int x = bounds.Position.X; x < bounds.Position.X + bounds.Size.X; x++)
    {
      for (int y = bounds.Position.Y; y < bounds.Position.Y + bounds.Size.Y; y++)
      {
        var pos = new Vector2I(x, y);
        // Source id -1 means Ground has no tile here. Such a cell gets the base tile unless
        // TouchEmptyCell finds a Ground tile on one side with a gap opposite it.
        bool beingReplaced = ground.GetCellSourceId(pos) == -1;
        bool isNotBorderline = !TouchEmptyCell(pos, ground);
        if (beingReplaced && isNotBorderline)
        {
          SetCell(pos, 0, BASE_TILE);
          emptyCells.Add(pos);
        }
      }
    }

    var gradientPlacements = new List<Dictionary<Vector2I, Vector2I>>();
    // Second pass: Apply gradients to outer edges
    for (int x = bounds.Position.X; x < bounds.Position.X + bounds.Size.X; x++)
    {
      for (int y = bounds.Position.Y; y < bounds.Position.Y + bounds.Size.Y; y++)
      {
        var pos = new Vector2I(x, y);
        // Cells filled in the first pass are skipped. Only cells inside the bounds are visited, so
        // gradients appear only within that rectangle.
        bool isBaseFilled = GetCellSourceId(pos) == 0;
        if (isBaseFilled) continue;

        Vector2I gradientTileId = DetermineGradientTile(pos);
        bool gradientNotNeeded = gradientTileId == BASE_TILE;
        if (gradientNotNeeded) continue;

        gradientPlacements.Add(new Dictionary<Vector2I, Vector2I> { { pos, gradientTileId } });
      }
    }

    // Update TileMap with gradiend values
    foreach (var cell in gradientPlacements)
    {
      // Placements are applied only after the whole scan because gradient tiles also use source 0.
      // Writing them during the scan would make later DetermineGradientTile calls treat them as
      // filled neighbours.
      foreach (var (position, gradientTileId) in cell)
      {
        SetCell(position, 0, gradientTileId, 0);
      }
    }
  }

  /// <summary>
  /// Checks if the given cell position is touching an empty cell in any direction.
  /// </summary>
  /// <param name="cellPos">The position of the cell to check.</param>
  /// <param name="ground">The ground tile map layer.</param>
  /// <returns>True if the cell is touching an empty cell, false otherwise.</returns>
  private bool TouchEmptyCell(Vector2I cellPos, TileMapLayer ground)
  {
    // Each of the eight checks pairs a neighbour holding a Ground tile from source 0 with the
    // opposite neighbour being empty. For cell (5,5) with a tile at (4,5) and none at (6,5), the
    // left check is true and the method returns true. Tiles from other sources satisfy neither
    // side of a check.
    bool leftCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y)) == -1;
    bool rightCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y)) == -1;
    bool topCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y - 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y + 1)) == -1;
    bool bottomCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y + 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y - 1)) == -1;
    bool topLeftCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y - 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y + 1)) == -1;
    bool topRightCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y - 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y + 1)) == -1;
    bool bottomLeftCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y + 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y - 1)) == -1;
    bool bottomRightCellTouchEmptyCell = ground.GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y + 1)) == 0 && ground.GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y - 1)) == -1;

    return leftCellTouchEmptyCell || rightCellTouchEmptyCell || topCellTouchEmptyCell || bottomCellTouchEmptyCell || topRightCellTouchEmptyCell || bottomLeftCellTouchEmptyCell || bottomRightCellTouchEmptyCell || topLeftCellTouchEmptyCell;
  }

  private Vector2I DetermineGradientTile(Vector2I cellPos)
  {
    // Reads this layer, not Ground. Left is true when the left neighbour holds a source-0 tile and
    // the right neighbour is empty, and the other three follow the same pattern along their axis.
    bool isEmptyOnLeft = GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y)) == 0 && GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y)) == -1;
    bool isEmptyOnRight = GetCellSourceId(new Vector2I(cellPos.X + 1, cellPos.Y)) == 0 && GetCellSourceId(new Vector2I(cellPos.X - 1, cellPos.Y)) == -1;
    bool isEmptyOnTop = GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y - 1)) == 0 && GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y + 1)) == -1;
    bool isEmptyOnBottom = GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y + 1)) == 0 && GetCellSourceId(new Vector2I(cellPos.X, cellPos.Y - 1)) == -1;

    // Alguna de las esquinas en las que se encuentra vacio
    if (isEmptyOnTop && isEmptyOnLeft) return INNER_TOP_LEFT;
    // Corner pairs are tested before single edges, so a cell with qualifying top and left
    // neighbours gets INNER_TOP_LEFT rather than GRADIENT_TOP. Top and bottom can never both be
    // true, nor can left and right.
    if (isEmptyOnTop && isEmptyOnRight) return INNER_TOP_RIGHT;
    if (isEmptyOnBottom && isEmptyOnLeft) return INNER_BOTTOM_LEFT;
    if (isEmptyOnBottom && isEmptyOnRight) return INNER_BOTTOM_RIGHT;

    // Alguno de los bordes por donde se encuentra vacío
    if (isEmptyOnTop) return GRADIENT_TOP;
    if (isEmptyOnBottom) return GRADIENT_BOTTOM;
    if (isEmptyOnLeft) return GRADIENT_LEFT;
    if (isEmptyOnRight) return GRADIENT_RIGHT;

    // Reached when no direction matches, including a cell with filled neighbours on both sides of
    // each axis. The BASE_TILE result tells the caller to place nothing.
    return BASE_TILE;
  }
}
