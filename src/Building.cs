/*
 * Fades a second texture in and out at random intervals. A one-shot timer fires, a tween fades the
 * texture's alpha to the other state, and when the tween finishes the timer restarts with a fresh
 * random wait, so waiting and fading take turns rather than overlapping.
 */
using Godot;
using System;

public partial class Building : Control
{
    [Export(PropertyHint.Range, "1,60,0.5")]
    public float MinToggleTime { get; set; } = 10f;

    [Export(PropertyHint.Range, "1,60,0.5")]
    public float MaxToggleTime { get; set; } = 15f;

    [Export(PropertyHint.Range, "0.1,5,0.1")]
    public float FadeDuration { get; set; } = 1f;

    private TextureRect _textureRect2;
    private Timer _toggleTimer;
    private Random _random;
    private Tween _fadeTween;
    private bool _isVisible = true;

    public override void _Ready()
    {
        _textureRect2 = GetNode<TextureRect>("TextureRect2")
                              ?? throw new NullReferenceException("TextureRect2 not found at 'TextureRect2'");

        _random = new Random();
        _toggleTimer = new Timer();
        _toggleTimer.OneShot = true;
        AddChild(_toggleTimer);

        var error = _toggleTimer.Connect(Timer.SignalName.Timeout, Callable.From(OnToggleTimerTimeout));
        if (error != Error.Ok)
            throw new ArgumentException($"Error connecting Timer.Timeout signal: {error}");

        StartRandomTimer();
    }

    private void OnToggleTimerTimeout()
    {
        // Stops any earlier fade so two tweens never drive the alpha at once.
        _fadeTween?.Kill();
        _fadeTween = CreateTween();

        _fadeTween.SetEase(Tween.EaseType.InOut);
        _fadeTween.SetTrans(Tween.TransitionType.Sine);

        _isVisible = !_isVisible;
        var targetAlpha = _isVisible ? 1.0f : 0.0f;

        _fadeTween.TweenProperty(_textureRect2, "modulate:a", targetAlpha, FadeDuration);

        // The timer restarts only once the fade ends, so each cycle lasts the random wait plus
        // FadeDuration.
        var error = _fadeTween.Connect(Tween.SignalName.Finished, Callable.From(StartRandomTimer));
        if (error != Error.Ok)
            throw new ArgumentException($"Error connecting Tween.Finished signal: {error}");
    }

    private void StartRandomTimer()
    {
        // Picks a wait from Min up to Max: with the defaults 10 and 15, NextDouble 0.4 gives 0.4 *
        // 5 + 10 = 12 seconds.
        var randomTime = (float)(_random.NextDouble() * (MaxToggleTime - MinToggleTime) + MinToggleTime);
        _toggleTimer.WaitTime = randomTime;
        _toggleTimer.Start();
    }
}
