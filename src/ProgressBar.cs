/*
 * Scales a coloured rectangle's width to a 0–1 fraction of its first nonzero width.
 */
using Godot;

public partial class ProgressBar : ColorRect
{
	private float _initialWidth = 0;

	public override void _Ready()
	{
		_initialWidth = Size.X;
	}

	public void Update(float value)
	{
		value = Mathf.Clamp(value, 0, 1);
		// Retries the capture when the width was zero at Ready.
		if (_initialWidth == 0)
		{
			_initialWidth = Size.X;
		}

		Size = new Vector2(_initialWidth * value, Size.Y);
	}
}
