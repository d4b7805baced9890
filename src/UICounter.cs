using Godot;
using System;
using static Godot.GD;

// Compteur pro : Animation sur 3 secondes + suivi des changements
public partial class UICounter : Label
{
	private int _target = 0;
	private int _step = 1;
	private float _refreshTime = 0.001f;
	private int _value = 0;
	private float _timeSinceLastStep = 0f;
	private float _animationTime = 3.0f;

	public int Target
	{
		get => _target;
		set => _target = value;
	}
	
	public float AnimationTime
	{
		get => _animationTime;
		set => _animationTime = value;
	}

	public bool IsInterupted  = false;

	[Signal]
	public delegate void CounterInteruptedEventHandler();

	public override void _Ready()
	{
	}

	public override void _Process(double delta)
	{
		// A zero target shows "0" without animating.
		if (_target == 0)
		{
			Text = "0";
			return;
		}
		if (_value == _target)
			return;

		_timeSinceLastStep += (float)delta;
		
		if (IsInterupted)
		{
			// If interrupted, snap to the target
			_value = _target ;
			Text = _value.ToString();
			EmitSignal("CounterInterupted");
			IsInterupted =false ;
		
		}
		// Update the value step by step
		UpdateValue();
	}

	public void UpdateValue()
	{
		// Step is about 1% of the target and never below 1.
		_step = (int)(_target / 100f);
		if (_step < 1)
			_step = 1;
		// AnimationTime is split over target/step ticks. A target of 500 gives step 5 and 100
		// ticks of 0.03 s each.
		_refreshTime = (_animationTime / ((float)_target / _step) );

		
		// Only update when enough time has passed
		if (_timeSinceLastStep < _refreshTime)
			return;
		
		// Leftover time is dropped and at most one step runs per frame, so slow frames stretch the
		// count past AnimationTime.
		_timeSinceLastStep = 0f;
		
		// Calculate remaining difference to handle approaching target correctly
		int remaining = _target - _value;
		
		// If we're close to target, just snap to it
		if (Math.Abs(remaining) < _step)
		{
			_value = _target;
			Text = _value.ToString();
			return;
		}
		
		// Increment or decrement by step
		_value += Math.Sign(remaining) * _step;
		Text = _value.ToString();
	}

	public bool HasReachedTarget()
	{
		return _value == _target;
	}

	public float GetAnimationTime()
	{
		return _animationTime;
	}
}
