/*
 * Explosive blast that damages every hitable object on its map cell as soon as it is initialised,
 * then frees itself when its animation finishes. _Ready caches the nodes, including the level
 * manager used for the hit lookup, so Init must run after _Ready.
 */
using Godot;
using System;
using System.Collections.Generic;
using VerminSlayer2.service;

public partial class VermineBlast : WeaponBase
{
	private AnimatedSprite2D _animatedSprite;
	private RayCast2D _ray;
	private Node _blastContainer;
	private LevelManager _levelManager;
	public int Range { get; set; } = 3;
	private static readonly Dictionary<string, Vector2> Directions = new Dictionary<string, Vector2>
	{
		{ "up", new Vector2(0, -1) },
		{ "down", new Vector2(0, 1) },
		{ "right", new Vector2(1, 0) },
		{ "left", new Vector2(-1, 0) }
	};

	public override void _Ready()
	{
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite") ?? throw new Exception("error no animated sprite found");
		_ray = GetNode<RayCast2D>("RayCast2D") ?? throw new Exception("Error no ray cast 2D");
		_levelManager = GetNode<LevelManager>("/root/Level") ?? throw new Exception("error LevelManager not found");
		_blastContainer = GetParent();

		_animatedSprite.Play("default");
	}

	/// <summary>
	/// The damage bounds are set before HitNearMobs runs because each hit rolls between them, and
	/// the hit happens at once, not on a timer.
	/// </summary>
	public void Init(Vector2 position, int minDamage, int maxDamage, int range)
	{
		Position = position;

		MinDamage = minDamage;
		MaxDamage = maxDamage;

		HitNearMobs();

		Range = range;
	}

	private void OnAnimatedSpriteAnimationFinished()
	{
		QueueFree();
	}

	private void HitNearMobs()
	{
		// Only the one cell containing the blast's global position is checked.
		Vector2I cellPos = GameManager.Instance.WorldToMap(GlobalPosition);

		List<IHitable> targets = _levelManager.GetIHitable(cellPos);

		if (targets.Count == 0)
			return;

		HitMobs(targets);
	}

	private void HitMobs(List<IHitable> targets)
	{
		foreach (IHitable target in targets)
		{
			// Each target gets its own roll, inclusive of both bounds: 2-5 can give 2, 3, 4 or 5.
			int damage = GD.RandRange(MinDamage, MaxDamage);

			target.GetHit(damage, Id, DamageManager.DamageType.Explosive);
		}
	}

	public override string GetTextData()
	{
		return $"range: {Range}, damages: {MinDamage}-{MaxDamage}";
	}
}
