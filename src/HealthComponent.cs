/*
 * Tracks hit points from MaxHealth down to zero; damage emits Died on first reaching zero, then
 * HealthChanged with the clamped value.
 */
using Godot;

public partial class HealthComponent : Node
{
	[Export] public int MaxHealth { get; set; } = 100;

	int _health;
	[Signal] public delegate void HealthChangedEventHandler(int currentHealth, int maxHealth);
	[Signal] public delegate void DiedEventHandler();

	public override void _Ready()
	{
		_health = MaxHealth;
	}

	public void Init()
	{
		_health = MaxHealth;
	}

	public void GetDamage(int damages)
	{
		// Skipping non-positive damage and hits at zero keeps Died from firing again until Init
		// resets health.
		if (damages <= 0 || _health <= 0)
			return;

		_health -= damages;

		if (_health <= 0)
		{
			_health = 0;
			EmitSignal(SignalName.Died);
		}

		EmitSignal(SignalName.HealthChanged, _health, MaxHealth);
	}

	public int GetHealth()
	{
		return _health;
	}

	public float GetHealthRatio()
	{
		return (float)_health / MaxHealth;
	}

	public bool IsDead()
	{
		return _health <= 0;
	}
}
