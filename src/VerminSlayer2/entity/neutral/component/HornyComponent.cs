using Godot;

namespace VerminSlayer2.entity.neutral.component;

// The vermine turns horny TimeToHorny seconds after this component enters the tree;
// DeactivateHornyState ends that and starts the wait again.
public partial class HornyComponent : Node
{
	[Export] public float TimeToHorny { get; set; } = 10f;

	private Timer _hornyTimer;
	private bool _isHorny = false;

	public override void _Ready()
	{
		_hornyTimer = new Timer { OneShot = true };
		_hornyTimer.Timeout += OnHornyTimerTimeout;
		AddChild(_hornyTimer);
		_hornyTimer.Start(TimeToHorny);
	}

	private void OnHornyTimerTimeout()
	{
		_isHorny = true;
	}

	public bool IsHorny()
	{
		return _isHorny;
	}

	public void DeactivateHornyState()
	{
		_isHorny = false;
		_hornyTimer.Start(TimeToHorny);
	}
}
