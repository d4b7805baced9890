/*
 * Lets the parent Vermine tunnel through wall tiles. While off cooldown, each frame it checks the
 * four cells next to the Vermine's map cell, and the first one holding both a wall and ground has
 * its wall and any decoration removed. Walls are then placed on empty cells around the dug cell,
 * using the removed tile's source and atlas coordinates, so the wall boundary moves outward.
 * _Ready must find the tile layers before _Process can dig, and each dig starts the cooldown that
 * _Process counts down.
 */
using Godot;
using System.Collections.Generic;

public partial class DigHoleComponent : Node2D
{
    private const int TileSize = 128;

    private Vermine _parentVermine;
    private MotionComponent _motionComponent;
    private TileMapContainer _tileMapContainer;
    private TileMapLayer _groundLayer;
    private TileMapLayer _wallsLayer;
    private List<TileMapLayer> _decorationLayers;

    /// <summary>
    /// Seconds between successful digs, copied into _cooldownTimer by StartCooldown.
    /// </summary>
    [Export] public float DigCooldown { get; set; } = 1f;

    private float _cooldownTimer = 0f;
    /// <summary>
    /// False while cooling down, and _Process only tries to dig when this is true.
    /// </summary>
    private bool _canDig = true;

    // Direcciones de vecinos (celdas adyacentes)
    private readonly Vector2I[] _neighborDirections = {
        new Vector2I(1, 0),   // Derecha
        new Vector2I(-1, 0),  // Izquierda
        new Vector2I(0, 1),   // Abajo
        new Vector2I(0, -1)   // Arriba
    };

    public override void _Ready()
    {
        _parentVermine = GetParent<Vermine>();
        if (_parentVermine == null)
        {
            throw new System.Exception("DigHoleComponent must be a child of a Vermine node");
        }

        _motionComponent = _parentVermine.GetNode<MotionComponent>("MotionComponent");
        if (_motionComponent == null)
        {
            throw new System.Exception("Parent Vermine must have a MotionComponent");
        }

        // Tries the fixed path first, then scans the Level node's direct children for the first
        // TileMapContainer, and _Ready throws if both fail.
        _tileMapContainer = GetNodeOrNull<TileMapContainer>("/root/Level/TileMapContainer");
        if (_tileMapContainer == null)
        {
            var levelNode = GetNode("/root/Level");
            if (levelNode != null)
            {
                foreach (var child in levelNode.GetChildren())
                {
                    if (child is TileMapContainer container)
                    {
                        _tileMapContainer = container;
                        break;
                    }
                }
            }
        }

        if (_tileMapContainer == null)
        {
            throw new System.Exception("DigHoleComponent: TileMapContainer not found");
        }

        _groundLayer = _tileMapContainer.GetGround();
        _wallsLayer = _tileMapContainer.GetWalls();
        _decorationLayers = FindDecorationLayers();
    }

    private List<TileMapLayer> FindDecorationLayers()
    {
        var layers = new List<TileMapLayer>();
        if (_tileMapContainer == null) return layers;
        
        foreach (var child in _tileMapContainer.GetChildren())
        {
            // Only direct children whose node name begins with "Decoration" are collected, so
            // nested layers are not searched.
            if (child is TileMapLayer layer && layer.Name.ToString().StartsWith("Decoration"))
            {
                layers.Add(layer);
            }
        }
        return layers;
    }

    public override void _Process(double delta)
    {
        if (_tileMapContainer == null) return;

        // With DigCooldown at 1 and frames of about 0.016 seconds, the timer reaches zero after
        // about 63 frames. The frame that re-enables digging does not dig itself, so the next
        // attempt comes one frame later.
        if (!_canDig)
        {
            _cooldownTimer -= (float)delta;
            if (_cooldownTimer <= 0)
            {
                _canDig = true;
            }
        }
        else
        {
            // If no wall qualifies, no cooldown starts, so the check repeats every frame.
            TryDigWall();
        }
    }

    private void TryDigWall()
    {
        // Obtener la posición del Vermine
        Vector2 vermineGlobalPosition = _parentVermine.GlobalPosition;
        
        // Convertir posición global a posición del mapa
        Vector2I vermineMapPosition = _tileMapContainer.LocalToMap(_groundLayer.ToLocal(vermineGlobalPosition));
        
        // Buscar el muro más cercano
        Vector2[] directions = { Vector2.Right, Vector2.Left, Vector2.Up, Vector2.Down };
        // Neighbors are tried in the order right, left, up, down, where up is negative Y in Godot.
        // The break stops after the first dig, so at most one wall is removed per attempt.
        foreach (var direction in directions)
        {
            Vector2I neighborPosition = vermineMapPosition + new Vector2I((int)direction.X, (int)direction.Y);
            
            if (HasWallAt(neighborPosition))
            {
                // Verificar que la celda del vecino tenga suelo (para no perder el suelo)
                if (HasGroundAt(neighborPosition))
                {
                    // Requiring ground under the wall means the dug cell becomes open floor.
                    DigWallAt(neighborPosition, vermineMapPosition);
                    StartCooldown();
                    break;
                }
            }
        }
    }

    private bool HasWallAt(Vector2I mapPosition)
    {
        if (_wallsLayer == null) return false;
        // A source id of -1 marks an empty cell in a TileMapLayer.
        return _wallsLayer.GetCellSourceId(mapPosition) != -1;
    }

    private bool HasGroundAt(Vector2I mapPosition)
    {
        if (_groundLayer == null) return false;
        return _groundLayer.GetCellSourceId(mapPosition) != -1;
    }

    private void DigWallAt(Vector2I wallTile, Vector2I vermineTile)
    {
        if (_wallsLayer == null) return;

        // Guardar datos de la celda para luego recolocar muros
        int sourceId = _wallsLayer.GetCellSourceId(wallTile);
        // Like the source id above, the atlas coordinates must be read before SetCell clears the
        // cell, or they would read as empty.
        Vector2I atlasCoords = _wallsLayer.GetCellAtlasCoords(wallTile);

        // Eliminar el muro
        _wallsLayer.SetCell(wallTile, -1);

        // Eliminar decoración asociada a ese muro en capas de decoración
        CleanDecorationAt(wallTile);

        // Recolocar muros alrededor (solo en celdas vacías que no son suelo)
        RebuildSurroundingWalls(wallTile, vermineTile, sourceId, atlasCoords);
    }

    private void CleanDecorationAt(Vector2I mapPosition)
    {
        if (_decorationLayers == null) return;

        foreach (TileMapLayer layer in _decorationLayers)
        {
            if (layer.GetCellSourceId(mapPosition) != -1)
            {
                layer.SetCell(mapPosition, -1);
            }
        }
    }

    /// <summary>
    /// Example: a Vermine at (3,3) digs the wall at (4,3). Then (5,3), (4,4) and (4,2) each get a
    /// copy of the removed wall tile if they hold neither wall nor ground, while (3,3) is skipped
    /// as the Vermine's cell.
    /// </summary>
    private void RebuildSurroundingWalls(Vector2I dugTile, Vector2I vermineTile, int sourceId, Vector2I atlasCoords)
    {
        if (_wallsLayer == null || _groundLayer == null) return;

        foreach (Vector2I dir in _neighborDirections)
        {
            Vector2I neighbor = dugTile + dir;
            
            // No colocar muro donde está el Vermine
            if (neighbor == vermineTile)
                continue;

            // Solo colocar muro si la celda está vacía (sin suelo y sin muro)
            if (!HasWallAt(neighbor) && !HasGroundAt(neighbor))
            {
                _wallsLayer.SetCell(neighbor, sourceId, atlasCoords);
            }
        }
    }

    private void StartCooldown()
    {
        _canDig = false;
        // Setting the timer to DigCooldown here makes _Process count down from the full value.
        _cooldownTimer = DigCooldown;
    }
}
