// Stands in for the Godot engine's Tween: property and callback steps, sequential or parallel,
// loops, easing, driven by the scene tree's frame step and stopped by pause through the node it is bound to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Tween : RefCounted
    {
        public enum TransitionType { Linear = 0, Sine = 1, Quint = 2, Quart = 3, Quad = 4, Expo = 5, Elastic = 6, Cubic = 7, Circ = 8, Bounce = 9, Back = 10, Spring = 11 }
        public enum EaseType { In = 0, Out = 1, InOut = 2, OutIn = 3 }
        public new class SignalName : RefCounted.SignalName { public static readonly StringName Finished = "finished", LoopFinished = "loop_finished"; }

        private readonly Node _bound;
        private readonly List<List<Tweener>> _steps = new();
        private int _current, _loops = 1, _loopsDone;
        private bool _running = true, _valid = true, _stepStarted, _parallelAll;
        private TransitionType _trans = TransitionType.Linear;
        private EaseType _ease = EaseType.InOut;
        internal long CreatedFrame;

        internal Tween(Node bound) { _bound = bound; }

        private T Append<T>(T tweener) where T : Tweener
        {
            if (_parallelAll && _steps.Count > 0) _steps[^1].Add(tweener); else _steps.Add(new List<Tweener> { tweener });
            return tweener;
        }

        public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
            Append(new PropertyTweener(@object, property, finalVal, duration, _trans, _ease));
        public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

        public Tween SetParallel(bool parallel = true) { _parallelAll = parallel; return this; }
        public Tween SetLoops(int loops = 0) { _loops = loops; return this; }
        public Tween SetEase(EaseType ease) { _ease = ease; return this; }
        public Tween SetTrans(TransitionType trans) { _trans = trans; return this; }

        public bool IsRunning() => _running && _valid;
        public void Play() { if (_valid) _running = true; }
        public void Stop() { _running = false; _current = 0; _loopsDone = 0; _stepStarted = false; }
        public void Kill() { _running = false; _valid = false; }

        /// <summary>Moves the tween on by one frame; false once it is done with (finished or killed).</summary>
        internal bool Advance(double delta)
        {
            if (!_valid) return false;
            if (!_running) return true;
            if (_bound != null && !IsInstanceValid(_bound)) { Kill(); return false; }
            // Only a bound node's pause state is checked, so a tween made by SceneTree.CreateTween
            // keeps running while the tree is paused. Godot stops an unbound tween when the tree
            // is paused.
            if (_bound != null && !_bound.CanProcess()) return true;
            if (_steps.Count == 0) { GD.PushError("Tween without commands, aborting."); Kill(); return false; }
            for (int guard = 0; _running && guard < 10000; guard++)
            {
                var step = _steps[_current];
                if (!_stepStarted) { foreach (var t in step) t.Start(); _stepStarted = true; }
                double left = step.Count == 0 ? delta : double.MaxValue;
                foreach (var t in step.ToList()) left = Math.Min(left, t.Advance(delta));
                if (left < 0) break;
                delta = left;
                _stepStarted = false;
                if (++_current < _steps.Count) continue;
                _current = 0;
                _loopsDone++;
                if (_loops > 0 && _loopsDone >= _loops)
                {
                    _running = false;
                    EmitSignal(SignalName.Finished);
                    if (!_running) _valid = false;
                    return _valid;
                }
                EmitSignal(SignalName.LoopFinished, _loopsDone);
                if (delta <= 0) break;
            }
            return true;
        }

        internal static double Ease(double t, TransitionType trans, EaseType ease)
        {
            // Elastic, Bounce, Back and Spring fall to the linear curve in this stub, while Godot
            // gives each of them its own curve.
            Func<double, double> @in = trans switch
            {
                TransitionType.Sine => x => 1 - Math.Cos(x * Math.PI / 2),
                TransitionType.Quad => x => x * x,
                TransitionType.Cubic => x => x * x * x,
                TransitionType.Quart => x => Math.Pow(x, 4),
                TransitionType.Quint => x => Math.Pow(x, 5),
                TransitionType.Expo => x => x == 0 ? 0 : Math.Pow(2, 10 * x - 10),
                TransitionType.Circ => x => 1 - Math.Sqrt(1 - x * x),
                _ => x => x,
            };
            return ease switch
            {
                EaseType.In => @in(t),
                EaseType.Out => 1 - @in(1 - t),
                EaseType.InOut => t < 0.5 ? @in(2 * t) / 2 : 1 - @in(2 - 2 * t) / 2,
                _ => t < 0.5 ? (1 - @in(1 - 2 * t)) / 2 : 0.5 + @in(2 * t - 1) / 2,
            };
        }
    }

    public abstract partial class Tweener : RefCounted
    {
        protected double Elapsed;
        internal virtual void Start() => Elapsed = 0;
        /// <summary>Adds the frame's time; returns the time left over past this tweener's end (negative while it runs).</summary>
        internal abstract double Advance(double delta);
    }

    public partial class PropertyTweener : Tweener
    {
        private readonly GodotObject _target;
        private readonly NodePath _property;
        private readonly Variant _final;
        private readonly double _duration;
        private Variant _initial;
        private Tween.TransitionType _trans;
        private Tween.EaseType _ease;

        internal PropertyTweener(GodotObject target, NodePath property, Variant final, double duration, Tween.TransitionType trans, Tween.EaseType ease)
        { _target = target; _property = property; _final = final; _duration = duration; _trans = trans; _ease = ease; }

        public PropertyTweener SetEase(Tween.EaseType ease) { _ease = ease; return this; }
        public PropertyTweener SetTrans(Tween.TransitionType trans) { _trans = trans; return this; }

        internal override void Start()
        {
            base.Start();
            if (!IsInstanceValid(_target)) return;
            _initial = _target.GetIndexed(_property);
        }

        internal override double Advance(double delta)
        {
            Elapsed += delta;
            if (!IsInstanceValid(_target)) return Elapsed - _duration;
            double t = _duration <= 0 ? 1 : Math.Min(1, Elapsed / _duration);
            _target.SetIndexed(_property, Lerp(_initial, _final, Tween.Ease(t, _trans, _ease)));
            return Elapsed - _duration;
        }

        private static Variant Lerp(Variant a, Variant b, double t)
        {
            float f = (float)t;
            // Only Vector2, Color and number pairs are blended. Any other type keeps its start
            // value and jumps to the final value when the step ends, while Godot interpolates most
            // value types, such as Vector3.
            return (a.Obj, b.Obj) switch
            {
                (Vector2 x, Vector2 y) => x + (y - x) * f,
                (Color x, Color y) => new Color(x.R + (y.R - x.R) * f, x.G + (y.G - x.G) * f, x.B + (y.B - x.B) * f, x.A + (y.A - x.A) * f),
                (long or double, long or double) => (double)a + ((double)b - (double)a) * t,
                _ => t >= 1 ? b : a,
            };
        }
    }

    public partial class CallbackTweener : Tweener
    {
        private readonly Callable _callback;
        private bool _done;
        internal CallbackTweener(Callable callback) { _callback = callback; }
        internal override void Start() { base.Start(); _done = false; }
        internal override double Advance(double delta)
        {
            Elapsed += delta;
            if (!_done) { _done = true; EngineHost.Guard(() => _callback.Call()); }
            return Elapsed;
        }
    }
}
