/*
 * Makes vermines on the grid cell under this gas sick at a fixed interval until its life timer
 * runs out. _Process adds up frame time and calls GazMobs each time the total passes the tick
 * length. GazMobs gives every Vermine among the cell's hit targets a damage roll and duration, and
 * it skips other targets.
 */
using Godot;
using System;

/// <summary>
/// Basic gaz area behavior. Damage the Vermines inside
/// </summary>
public partial class Gaz : Node2D
{
	#region Properties

	public float SicknessDuration
	{
		get => _sicknessDuration;
		set => _sicknessDuration = value;
	}

	public int MinDamage
	{
		get => _minDamage;
		set => _minDamage = value;
	}

	public int MaxDamage
	{
		get => _maxDamage;
		set => _maxDamage = value;
	}
    
	public int SicknessDamages
	{
		// Integer average, so a minimum of 10 and a maximum of 15 give 12. Setting it makes both
		// bounds equal.
		get => (_minDamage + _maxDamage ) / 2;
		set
		{
			_minDamage = value;
			_maxDamage = value;
		}
	}
	#endregion

	#region Private properties

	private Timer _lifeTimer;
	private LevelManager _levelManager;
	private float _sicknessDuration = 0f;
	private int _minDamage = 10;
	private int _maxDamage = 10;
	private string _damagesType = "poison";
	private float _gazTick = 0.2f;
	private float _previousGazTick = 0.0f;
	private int _energy = 0;
	
	#endregion
	
    #region Engine methods
    
    public override void _Ready()
	{
		_lifeTimer = GetNode<Timer>("LifeTimer") ?? throw new Exception("Error no lifetimer found");
		_levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("LevelManager not found");
		_lifeTimer.Start();
	}

	public override void _Process(double delta)
	{
		_previousGazTick += (float)delta;
		
		if (_previousGazTick > _gazTick)
		{
			// Resetting to zero drops the overshoot. At 60 frames per second the strict check
			// first passes on the 13th frame, at about 0.217 s.
			_previousGazTick = 0f;
			GazMobs();
		}
	}
	
	#endregion
	#region Custom methods
	
	private void GazMobs()
	{
		var mapPosition = GameManager.Instance.WorldToMap(Position);

		// gazing the vermines
		var targets = _levelManager.GetIHitable(mapPosition);
		foreach (var target in targets)
		{
			if (target is Vermine vermine)
			{
				var damages = GD.RandRange(_minDamage, _maxDamage);
				vermine.GetSick(damages, _sicknessDuration);
			}
		}
	}
	
	#endregion
	
	#region OnScene methods

	private void OnLifeTimerTimeout()
	{
		QueueFree();
	}
	
	#endregion
}
