/*
 * Drifts the rect around its start: each frame it moves at Speed per second toward a random point
 * within Radius of the start, picking a new one on arrival.
 */
using Godot;

public partial class CloudTextureRect : TextureRect
{
    // Export variables
    [Export]
    public float Speed { get; set; } = 10;
    [Export]
    public float Radius { get; set; } = 50;

    // Private variables
    private Vector2 _originalPosition;
    private Vector2 _targetPosition;
    private RandomNumberGenerator _rng;

	public override void _Ready()
    {
        // Captured once, so targets stay centred on the start, not on the drifting position.
        _originalPosition = Position;
        _rng = new RandomNumberGenerator();
        _rng.Randomize();
        _targetPosition = GetRandomPositionInRadius();
    }

    public override void _Process(double delta)
    {
        Position = Position.MoveToward(_targetPosition, Speed * (float)delta);
        if (Position.DistanceTo(_targetPosition) < 1)
        {
            _targetPosition = GetRandomPositionInRadius();
        }
    }

    private Vector2 GetRandomPositionInRadius()
    {
        float angle = _rng.RandfRange(0, Mathf.Tau);
        float distance = _rng.RandfRange(0, Radius);
        // For example, angle Tau/4 and distance 20 give about the start plus (0, 20).
        return _originalPosition + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
    }
}
