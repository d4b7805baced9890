/*
 * Periodically makes the parent's sprite, shadow sprite and health bar fade between fully visible
 * and fully transparent at random. On ready it finds those sibling nodes on the parent and starts
 * a repeating half-second timer. On each timeout a random roll picks invisible about 80% of the
 * time, and a one-second alpha tween runs only when the state actually changes. Leaving the tree
 * stops any fade, restores both sprites to full alpha and unhooks the timer handler.
 */
using Godot;
using System;

public partial class InvisibilityComponent : Node2D 
{
    // Configuration
    private const float CHECK_INTERVAL = 0.5f;
    /// <summary>
    /// Each check picks invisible when GD.Randf() is below this value, so visible phases tend to be
    /// short.
    /// </summary>
    private const float INVISIBILITY_CHANCE = 0.8f;
    private const float INVISIBLE_ALPHA = 0.0f;
    private const float VISIBLE_ALPHA = 1.0f;
    private const float TRANSITION_DURATION = 1.0f;

    // References
    private AnimatedSprite2D _animatedSprite;
    private AnimatedSprite2D _shadowSprite;
    private HealthBarComponent _healthBar;
    private Timer _checkTimer;
    private Tween _alphaTween;

    // State tracking
    private bool _isInvisible = false;

    public override void _Ready()
    {
        var parent = GetParent();
        
        // Setup sprite references
        _animatedSprite = parent.GetNode<AnimatedSprite2D>("AnimatedSprite2D");
        _shadowSprite = parent.GetNode<AnimatedSprite2D>("ShadowAnimatedSprite2D");
        // Unlike the two sprites, the health bar is required: if it is missing, startup throws.
        _healthBar = parent.GetNodeOrNull<HealthBarComponent>("HealthBarComponent") ?? throw new ArgumentNullException("Error should not be null");

        // Setup timer for checking invisibility
        _checkTimer = new Timer
        {
            WaitTime = CHECK_INTERVAL,
            Autostart = true
        };
        // The handler is attached before AddChild, so it is in place before the autostarted timer
        // can fire.
        _checkTimer.Timeout += OnCheckTimerTimeout;
        AddChild(_checkTimer);
    }

    private void OnCheckTimerTimeout()
    {
        // Generate random number to determine invisibility state
        bool shouldBeInvisible = GD.Randf() < INVISIBILITY_CHANCE;

        // Only tween if state is changing
        if (shouldBeInvisible != _isInvisible)
        {
            // The new state is stored before the fade, so later checks compare against the target
            // rather than the current alpha. For example, after a switch to invisible, another
            // invisible roll does nothing.
            _isInvisible = shouldBeInvisible;
            TweenTransparency(_isInvisible ? INVISIBLE_ALPHA : VISIBLE_ALPHA);
        }
    }

    private void TweenTransparency(float targetAlpha)
    {
        // Cancel any existing tween
        _alphaTween?.Kill();
        
        // Create new tween for smooth transition
        _alphaTween = CreateTween();
        // All three targets fade together over the same second instead of one after another.
        _alphaTween.SetParallel(true);

        if (_animatedSprite != null)
        {
            // Create tween for main sprite
            var animatedMod = _animatedSprite.Modulate;
            // Only alpha is changed; the existing RGB tint is kept.
            animatedMod.A = targetAlpha;
            
            _alphaTween.TweenProperty(_animatedSprite, "modulate", animatedMod, TRANSITION_DURATION)
                .SetEase(Tween.EaseType.InOut)
                .SetTrans(Tween.TransitionType.Sine);
        }

        if (_shadowSprite != null)
        {
            // Create tween for shadow sprite
            var shadowMod = _shadowSprite.Modulate;
            shadowMod.A = targetAlpha;
            
            _alphaTween.TweenProperty(_shadowSprite, "modulate", shadowMod, TRANSITION_DURATION)
                .SetEase(Tween.EaseType.InOut)
                .SetTrans(Tween.TransitionType.Sine);
        }

        if (_healthBar != null)
        {
            // Create tween for health bar
            var healthBarMod = _healthBar.Modulate;
            healthBarMod.A = targetAlpha;
            
            _alphaTween.TweenProperty(_healthBar, "modulate", healthBarMod, TRANSITION_DURATION)
                .SetEase(Tween.EaseType.InOut)
                .SetTrans(Tween.TransitionType.Sine);
        }
    }

    // Set transparency immediately
    private void SetTransparency(float alpha)
    {
        if (_animatedSprite != null)
        {
            var color = _animatedSprite.Modulate;
            color.A = alpha;
            _animatedSprite.Modulate = color;
        }

        if (_shadowSprite != null)
        {
            var shadowColor = _shadowSprite.Modulate;
            shadowColor.A = alpha;
            _shadowSprite.Modulate = shadowColor;
        }
    }

    public override void _ExitTree()
    {
        // Cleanup
        _alphaTween?.Kill();
        // Only the two sprites are reset here; the health bar keeps whatever alpha it had.
        SetTransparency(VISIBLE_ALPHA);

        if (_checkTimer != null)
        {
            _checkTimer.Timeout -= OnCheckTimerTimeout;
        }
    }
}
