/*
 * Keeps the level's mobs as children of this Godot node and answers queries about them. Init must
 * run before OnMobDied or GetMobsOnTile, because those use the tile map, level manager and UI
 * control it stores. When a mob dies, OnMobDied counts the kill, credits its coins, refreshes the
 * coin display and drops a coin at its position. OnMobSpawn emits MaxMobsReached, which _Ready
 * connects to the game manager.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class MobManager : Node
{

	private LevelManager _levelManager;
	private UIControl _uiControl;
	private TileMapContainer _tileMap;
	private PackedScene _hitComponentScene;
	public int KillCount { get; private set; } = 0;
	private double _previousSpawnTime = 0;
	private const int MAX_MOBS = 100;
	public const int MaxVerminesFromReproduction = 100;

	public override void _Ready()
	{
		Connect(SignalName.MaxMobsReached, Callable.From(GameManager.Instance.OnMaxMobsReached));
	}

	public void Init(TileMapContainer tileMap)
	{
		_tileMap = tileMap;
		_levelManager = GetParent<LevelManager>() ?? throw new ArgumentNullException("Error level manager should be parent");
		_uiControl = (UIControl)GetNode("/root/Level/CanvasLayer/UIControl") ?? throw new ArgumentNullException("Error UIControl not found");
		// Resets the tally, so each Init starts counting kills from zero.
		KillCount = 0;
	}

	public PackedScene HitComponentScene
	{
		get { return _hitComponentScene; }
	}

	public void KillAll()
	{
		foreach (var child in GetChildren())
		{
			if (child is Vermine vermine)
			{
				vermine.Die();
			}
		}
	}

	public override void _Process(double delta)	
	{ }
			

	public void OnMobDied(Vermine vermine)
	{
		KillCount += 1;
		AchievementManager.Instance.IncrementVerminKillCount();

		// Coins are credited only when positive, but the display is refreshed on every death.
		if (vermine.Coins > 0)
		{
			_levelManager.AddCoins(vermine.Coins);
		}
		_uiControl.UpdateCoinCount(_levelManager.GetCoins());
		
		var coinScene = GameManager.Instance.GetPreloadedScene("res://entity/neutral/Coin.tscn") ?? throw new ArgumentNullException("Error can't init coin scene");
		var coin = (Node2D)coinScene.Instantiate();
		// The coin is added to the level's drop container, not to this manager, so it is never
		// counted as a mob.
		coin.Position = vermine.Position;
		
		var dropableContainer = (Node2D)GetNode("/root/Level/DropableContainer") ?? throw new ArgumentNullException("Error DropableContainer not found");
		dropableContainer.AddChild(coin);
	}

	public int GetKillCount()
	{
		return KillCount;
	}

	private void _DeferredAddChild(Node child)
	{
		AddChild(child);
	}
	[Signal]
	public delegate void MaxMobsReachedEventHandler();

	public void OnMobSpawn()
	{
		// GetChildCount counts every child, so once there are 100 children each later spawn call
		// emits the signal again.
		if (GetChildCount() >= MAX_MOBS)
		{
			EmitSignal(SignalName.MaxMobsReached);
		}
	}

	public string GetOpposite(string dir)
	{
		return dir switch
		{
			"up" => "down",
			"down" => "up",
			"left" => "right",
			"right" => "left",
			_ => throw new ArgumentException("Invalid direction", nameof(dir)),
		};
	}

	public int GetMobsCount()
	{
		// if managers still exists
		if(IsInstanceValid(this))
			return GetChildCount();
		else
			return 0;
	}
	
	public Vermine GetFirstMob()
	{
		foreach (var child in GetChildren())
		{
			if (child is Vermine vermine)
			{
				return vermine;
			}
		}
		return null;
	}

	public List<Vermine> GetMobsOnTile(Vector2I tile)
	{
		List<Vermine> mobsOnTile = new List<Vermine>();
		foreach (var child in GetChildren())
		{
			if (child is Vermine vermine)
			{
				// Each mob's global position is mapped to a tile cell; the list is empty when no
				// mob matches.
				var mobTile = _tileMap.LocalToMap(vermine.GlobalPosition);
				if (mobTile == tile)
				{
					mobsOnTile.Add(vermine);
				}
			}
		}
		return mobsOnTile;
	}

	public void Pause()
	{
		this.GetTree().Paused = true;
	}

	public void Play()
	{
		this.GetTree().Paused = false;
	}
	
	public int GetMobDot()
	{
		float dot = 0;
		foreach (var child in GetChildren())
		{
			if (child is Vermine vermine)
			{
				// Sterilized mobs add nothing: toxicities 2.5 and 1.5 with the second sterilized
				// sum to 2.5, and the int cast then drops any fraction.
				if (!vermine.IsSterilized())
				{
					dot += vermine.Toxicity;
				}
			}
		}

		dot = EquipmentManager.Instance.ApplyDefenceBonus(dot);

		return (int)dot;
	}
	

	
	internal void RemoveMob(Vermine mobOntile)
	{
		mobOntile.Die();
	}
}
