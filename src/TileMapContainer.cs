/*
 * Wraps a ground and a walls tile layer, both found by child name in _Ready, and hides the walls
 * while keeping them queryable. The ground layer also supplies coordinate conversion and the map
 * centre. A boss-death animation is played here, and its finish is relayed as a signal.
 */
using System;
using Godot;

public partial class TileMapContainer : Node2D
{
	[Export]
	public bool IsBossMap = false;

	private TileMapLayer _ground;
	private TileMapLayer _walls;

	[Signal]
	public delegate void BossDeathLevelAnimationFinishedEventHandler();

	public override void _Ready()
	{
		_ground = GetNode<TileMapLayer>("Ground");
		_walls = GetNode<TileMapLayer>("Walls");
		// Walls stay in the tree for cell lookups; only their drawing is hidden.
		_walls.Hide();
	}

	public TileMapLayer GetGround()
	{
		return _ground;
	}

	public TileMapLayer GetWalls()
	{
		return _walls;
	}

	public Vector2 GetCenter()
	{
		var groundUsedCells = _ground.GetUsedCells();
		float tileSize = GameManager.TileSize;

		// Bounds start from the first cell, so only the cells count. Cells at x 2..6 give minX
		// 256, maxX 768, centreX 512.
		float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;

		foreach (Vector2I cell in groundUsedCells)
		{
			// Positions are cell index times GameManager.TileSize, not the layer's MapToLocal
			// result.
			float x = cell.X * tileSize;
			float y = cell.Y * tileSize;

			if (x < minX) minX = x; if (x > maxX) maxX = x;
			if (y < minY) minY = y; if (y > maxY) maxY = y;
		}

		float centerX = (maxX - minX) * 0.5f + minX;
		float centerY = (maxY - minY) * 0.5f + minY;
		return new Vector2(centerX, centerY);
	}

	public bool HasGroundAtMapPosition(Vector2I mapPosition)
	{
		var sourceId = _ground.GetCellSourceId(mapPosition);
		// Godot returns source id -1 for an empty cell, so any painted tile counts.
		return sourceId != -1;
	}

	public bool HasWallCellAtMapPosition(Vector2I mapPosition)
	{
		var sourceId = _walls.GetCellSourceId(mapPosition);
		return sourceId != -1;
	}

	public Vector2I LocalToMap(Vector2 localPosition)
	{
		// Both conversions use the ground layer's grid, which is also used for wall lookups by map
		// position.
		return _ground.LocalToMap(localPosition);
	}

	public Vector2 MapToLocal(Vector2I mapCoords)
	{
		return _ground.MapToLocal(mapCoords);
	}

	public void PlayBossDeathLevelAnimation()
	{
		AnimationPlayer animationPlayer =
			GetNode<AnimationPlayer>("AnimationPlayer")
			?? throw new ApplicationException("No AnimationPlayer found on this TileMapContainer");

		animationPlayer.Play("boss_death");
	}

	public void OnAnimationFinished(string animName)
	{
		// Other animation names are ignored, so only boss_death emits
		// BossDeathLevelAnimationFinished.
		if (animName == "boss_death")
		{
			EmitSignal(SignalName.BossDeathLevelAnimationFinished);
		}
	}
}
