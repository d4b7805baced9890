using System;
using Godot;
using Godot.Collections;
using VerminSlayer2.entity.neutral;
using VerminSlayer2.entity.neutral.component;

public partial class ReproduceComponent : Node2D, IReproducable
{
	[Signal]
	public delegate void MobSpawnEventHandler(ReproduceComponent sender, Vector2 position, Vector2 direction);
	
	[Export]
	public bool AbleToReproduce { get; set; } = false;

	[Export]
	public float ReproductionCooldown { get; set; } = 10.0f;

	[Export]
	public float ReproductionSuccessRate { get; set; } = 0.5f;

	[Export]
	public int ChildrenPerReproduction { get; set; } = 1;

	private Timer _sterilizedTimer;
	private Timer _reporductionTimer;

	private Shader _desaturatedShader;
	
	private AnimationPlayer _animationPlayer;
	
	private Area2D _area2D;

	private bool _isSterilized = false;

	private MotionComponent _motionComponent;

	public override void _Ready()
	{
		_sterilizedTimer = GetNode<Timer>("SterilizationTimer") ?? throw new NullReferenceException("SterilizationTimer introuvable");
		_animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new NullReferenceException("AnimationPlayer introuvable");
		_area2D = GetNode<Area2D>("Area2D") ?? throw new NullReferenceException("Area2D introuvable");
		_reporductionTimer = GetNode<Timer>("ReproductionTimer") ?? throw new NullReferenceException("ReproductionTimer introuvable");
		_motionComponent = GetParent().GetNode<MotionComponent>("MotionComponent") ?? throw new NullReferenceException("MotionComponent introuvable");
		
		// Each creature starts on cooldown, so newly spawned ones cannot breed straight away.
		AbleToReproduce = false;
		_reporductionTimer.Start(ReproductionCooldown);
	}

	public void OnArea2DEntered(Area2D area)
	{
		if (!AbleToReproduce || _isSterilized)
		{
			return;
		}
		
		// Skip if the area owner is a reproducable that cannot reproduce yet
		if (area.GetParent() is IReproducable reproducable)
		{
			// Both partners must be off cooldown and fertile before an encounter can count.
			if (!reproducable.AbleToReproduce || (reproducable is ReproduceComponent partner && partner._isSterilized))
			{
				return;
			}
		}

		// deactivate horny state if entering an other vermine
		if (area.GetParent().GetParent() is Vermine otherVermine)
		{
			var horny = otherVermine.GetNodeOrNull<HornyComponent>("HornyComponent");
			if (horny != null && horny.IsHorny())
			{
				// Another vermine's horny state is turned off on contact, even when the encounter
				// goes on to fail.
				horny.DeactivateHornyState();
			}
		}
		

		// Skip if the area owner is not a vermine of the same type
		if (area.GetParent().GetParent() is not Vermine vermine || vermine.Id != GetParent<Vermine>().Id)
		{
			return;
		}

		// With a rate of 0.5, about half of qualifying encounters go on to breed. A failed roll
		// leaves the cooldown untouched, so the next contact tries again.
		if (GD.Randf() > ReproductionSuccessRate)
		{
			return;
		}
		
		Reproduce();
	}

	public void OnReproductionTimerTimeOut()
	{
		AbleToReproduce = true;
	}
	
	public void SetSterilized(float sterilizedTime = 20)
	{
		// Calling this again restarts the timer. The default is 20 seconds.
		_sterilizedTimer.Start(sterilizedTime);
		_isSterilized = true;
	}
	
	private void OnSterilizedTimerTimeout()
	{
		_isSterilized = false;
		GetParent<Vermine>().ClearSterilized();
	}

	private void Reproduce()
	{
		// Check mob manager to avoid too many spawns
		var mobManager = GetNodeOrNull<MobManager>("/root/Level/MobManager");
		// Above 100 mobs nothing happens: no animation, and the cooldown is not reset.
		if (mobManager != null && mobManager.GetMobsCount() >= MobManager.MaxVerminesFromReproduction)
		{
			return;
		}

		_animationPlayer.Play("heart_pop");

		// Spawn based on configured children per reproduction
		var oppositeDirection = _motionComponent.GetOppositeDirection();
		// At least one child is produced, even when the setting is zero or negative.
		int spawnCount = Math.Max(1, ChildrenPerReproduction);

		var parent = GetParent<Vermine>();
		int vermineId = parent.Id;
		// The position is read now because the spawn runs later, after the parent may have moved.
		var parentPosition = GetParent<Node2D>().Position;

		for (int i = 0; i < spawnCount; i++)
		{
			// Re-check global limit before each individual spawn, counting the spawns already deferred
			if (mobManager != null && mobManager.GetMobsCount() + i >= MobManager.MaxVerminesFromReproduction)
			{
				break;
			}

			// Defer instantiating the new mob to avoid "Parent node is busy setting up children" error
			CallDeferred(nameof(DeferredSpawn), vermineId, parentPosition, oppositeDirection);
			// Emit signal for information
			EmitSignal(SignalName.MobSpawn, this, parentPosition, oppositeDirection);
		}

		// Reset state and timer
		AbleToReproduce = false;
		// The cooldown restarts only after a reproduction gets past the population check.
		_reporductionTimer.Start(ReproductionCooldown);
	}
	
	private void DeferredSpawn(int vermineId, Vector2 newPosition, Vector2 newDirection)
	{
		var mobManager = GetNode<MobManager>("/root/Level/MobManager") ?? throw new ArgumentNullException("Error getting mob manager");
		
		var newVermine = VermineRepository.Instance.Load(vermineId);

		newVermine.Init(1);
		newVermine.Position = newPosition;
		
		newVermine.SetNewDirection(newDirection);
		
		mobManager.AddChild(newVermine);
		
		// Signals are connected only after the new vermine has been added under the mob manager.
		newVermine.ConnectSignals();
	}
	
	private void Spawn(Vermine vermine, Vector2 newPosition, Vector2 newDirection)
	{
		if (vermine == null)
		{
			throw new ArgumentNullException(nameof(vermine), "Vermine cannot be null");
		}

		// Defer spawning to avoid "Parent node is busy setting up children" error
		CallDeferred(nameof(DeferredSpawn), vermine.Id, newPosition, newDirection);
	}
}
