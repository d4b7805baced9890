using Godot;
using VerminSlayer2.service;

// A body in the level that blocks a vermine's path: rays hit it, hits wear it down and it goes at zero health.
public partial class Block : StaticBody2D, IHitable
{
	[Export] public int MaxHealth { get; set; } = 100;

	private int _health;

	public override void _Ready()
	{
		_health = MaxHealth;
	}

	public int GetHealth()
	{
		return _health;
	}

	public void GetHit(int damages, int? weaponId = null, DamageManager.DamageType damageType = DamageManager.DamageType.Neutral)
	{
		if (_health <= 0 || damages <= 0) return;

		_health -= damages;
		if (_health <= 0)
		{
			QueueFree();
		}
	}
}
