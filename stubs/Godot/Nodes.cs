// Stands in for the Godot engine's node and resource classes the game uses. Drawing, sound output, physics and
// animation playback are not done here: their members are plain properties and calls that do nothing (a ray sees
// nothing, no area fires, a sound or an animation never finishes by itself). Tile layers, sprite frames and
// positions keep their data for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    // ---- canvas ----
    public partial class CanvasItem : Node
    {
        public new class SignalName : Node.SignalName { }
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = Colors.White;
        public Material Material { get; set; }
        public void Show() => Visible = true;
        public void Hide() => Visible = false;
        public Vector2 GetGlobalMousePosition() => Vector2.Zero;
        /// <summary>Position of the nearest canvas item above, up to a canvas layer (translation only).</summary>
        internal Vector2 ParentOrigin()
        {
            for (var n = GetParent(); n != null && n is not CanvasLayer; n = n.GetParent())
                if (n is Node2D node2D) return node2D.GlobalPosition; else if (n is Control c) return c.GlobalPosition;
            return Vector2.Zero;
        }
    }

    public partial class Node2D : CanvasItem
    {
        public Node2D() { }
        public Vector2 Position { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;
        public Vector2 GlobalPosition { get => ParentOrigin() + Position; set => Position = value - ParentOrigin(); }
        public Vector2 ToLocal(Vector2 globalPoint) => globalPoint - GlobalPosition;
    }

    public partial class CanvasLayer : Node { }

    public partial class Control : CanvasItem
    {
        public enum MouseFilterEnum { Stop = 0, Pass = 1, Ignore = 2 }
        public new class SignalName : CanvasItem.SignalName { }
        private readonly Dictionary<string, Color> _themeColors = new();
        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;
        public MouseFilterEnum MouseFilter { get; set; } = MouseFilterEnum.Stop;
        public Vector2 GlobalPosition { get => ParentOrigin() + Position; set => Position = value - ParentOrigin(); }
        public Rect2 GetGlobalRect() => new(GlobalPosition, Size * Scale);
        public void AddThemeColorOverride(StringName name, Color color) => _themeColors[name] = color;
        internal override bool SetSpecial(string name, Variant value)
        {
            if (!name.StartsWith("theme_override_colors/")) return false;
            _themeColors[name["theme_override_colors/".Length..]] = (Color)value;
            return true;
        }
        internal override bool GetSpecial(string name, out Variant value)
        {
            value = default;
            if (!name.StartsWith("theme_override_colors/") || !_themeColors.TryGetValue(name["theme_override_colors/".Length..], out var c)) return false;
            value = c;
            return true;
        }
    }

    public partial class Container : Control { }
    public partial class BoxContainer : Container { }
    public partial class HBoxContainer : BoxContainer { }
    public partial class VBoxContainer : BoxContainer { }
    public partial class GridContainer : Container { }
    public partial class Panel : Control { public new class SignalName : Control.SignalName { } }
    public partial class ColorRect : Control { public Color Color { get; set; } = Colors.White; }
    public partial class TextureRect : Control { }
    public partial class Label : Control { public new class SignalName : Control.SignalName { } public string Text { get; set; } = ""; }

    public partial class BaseButton : Control
    {
        public new class SignalName : Control.SignalName { public static readonly StringName Pressed = "pressed"; }
        public event Action Pressed { add => Connect(SignalName.Pressed, Callable.From(value)); remove => Disconnect(SignalName.Pressed, Callable.From(value)); }
        public bool Disabled { get; set; }
        public bool ButtonPressed { get; set; }
    }
    public partial class Button : BaseButton { public new class SignalName : BaseButton.SignalName { } public string Text { get; set; } = ""; }
    public partial class TextureButton : BaseButton
    {
    }

    public partial class Sprite2D : Node2D
    {
    }

    public partial class AnimatedSprite2D : Node2D
    {
        public new class SignalName : Node2D.SignalName { public static readonly StringName AnimationFinished = "animation_finished"; }
        public event Action AnimationFinished { add => Connect(SignalName.AnimationFinished, Callable.From(value)); remove => Disconnect(SignalName.AnimationFinished, Callable.From(value)); }
        public SpriteFrames SpriteFrames { get; set; }
        public StringName Animation { get; set; } = "default";
        public int Frame { get; set; }
        public bool FlipH { get; set; }
        public void Play(StringName name = null, float customSpeed = 1f, bool fromEnd = false)
        {
            if (name != null && !name.IsEmpty && name != Animation) { Animation = name; Frame = 0; }
        }
        public void Stop() => Frame = 0;
    }

    public partial class Camera2D : Node2D
    {
        public Vector2 Zoom { get; set; } = Vector2.One;
    }

    public partial class CollisionObject2D : Node2D
    {
        public uint CollisionLayer { get; set; } = 1;
        public uint CollisionMask { get; set; } = 1;
    }
    public partial class PhysicsBody2D : CollisionObject2D { }
    public partial class StaticBody2D : PhysicsBody2D { }
    public partial class Area2D : CollisionObject2D
    {
        public new class SignalName : Node2D.SignalName { }
    }
    public partial class CollisionShape2D : Node2D { }

    public partial class RayCast2D : Node2D
    {
        public bool Enabled { get; set; } = true;
        public Vector2 TargetPosition { get; set; } = new(0, 50);
        public void ForceRaycastUpdate() { }
        public bool IsColliding() => false;
        public GodotObject GetCollider() => null;
    }

    public partial class AudioStreamPlayer : Node
    {
        public new class SignalName : Node.SignalName { public static readonly StringName Finished = "finished"; }
        public event Action Finished { add => Connect(SignalName.Finished, Callable.From(value)); remove => Disconnect(SignalName.Finished, Callable.From(value)); }
        public AudioStreamPlayer() { }
        public AudioStream Stream { get; set; }
        public StringName Bus { get; set; } = "Master";
        public float VolumeDb { get; set; }
        public bool Playing { get; set; }
        public void Play(float fromPosition = 0f) => Playing = true;
        public void Stop() => Playing = false;
    }

    public partial class AnimationMixer : Node
    {
        public new class SignalName : Node.SignalName { public static readonly StringName AnimationFinished = "animation_finished"; }
        public delegate void AnimationFinishedEventHandler(StringName animName);
        public event AnimationFinishedEventHandler AnimationFinished
        {
            add => Connect(SignalName.AnimationFinished, Callable.FromDelegate(value));
            remove => Disconnect(SignalName.AnimationFinished, Callable.FromDelegate(value));
        }
        private readonly Dictionary<string, Animation> _animations = new();
        public Animation GetAnimation(StringName name) => _animations.TryGetValue(name, out var a) ? a : null;
        public string[] GetAnimationList() => _animations.Keys.ToArray();
        public bool HasAnimation(StringName name) => _animations.ContainsKey(name);
    }

    public partial class AnimationPlayer : AnimationMixer
    {
        public new class SignalName : AnimationMixer.SignalName { }
        public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false) { }
        public void Queue(StringName name) { }
        public void Stop(bool keepState = false) { }
    }

    public partial class Animation : Resource
    {
        public enum TrackType { Value = 0, Position3D = 1, Rotation3D = 2, Scale3D = 3, BlendShape = 4, Method = 5, Bezier = 6, Audio = 7, Animation = 8 }
        // Tracks come with an animation's scene, which this engine does not read, so an animation has none.
        public int GetTrackCount() => 0;
        public TrackType TrackGetType(int trackIdx) => throw new ArgumentOutOfRangeException(nameof(trackIdx));
        public NodePath TrackGetPath(int trackIdx) => throw new ArgumentOutOfRangeException(nameof(trackIdx));
        public int TrackGetKeyCount(int trackIdx) => throw new ArgumentOutOfRangeException(nameof(trackIdx));
        public Variant TrackGetKeyValue(int trackIdx, int keyIdx) => throw new ArgumentOutOfRangeException(nameof(trackIdx));
        public void TrackSetKeyValue(int trackIdx, int key, Variant value) => throw new ArgumentOutOfRangeException(nameof(trackIdx));
    }

    // ---- tiles ----
    public partial class TileSet : Resource { public Vector2I TileSize { get; set; } = new(16, 16); }

    /// <summary>Keeps its cells for real; map and local coordinates follow the tile set's tile size.</summary>
    public partial class TileMapLayer : Node2D
    {
        private readonly Dictionary<Vector2I, (int source, Vector2I atlas, int alt)> _cells = new();
        public TileSet TileSet { get; set; } = new();
        public void SetCell(Vector2I coords, int sourceId = -1, Vector2I? atlasCoords = null, int alternativeTile = 0)
        {
            var atlas = atlasCoords ?? new Vector2I(-1, -1);
            if (sourceId < 0 || atlas == new Vector2I(-1, -1)) _cells.Remove(coords); else _cells[coords] = (sourceId, atlas, alternativeTile);
        }
        public int GetCellSourceId(Vector2I coords) => _cells.TryGetValue(coords, out var c) ? c.source : -1;
        public Vector2I GetCellAtlasCoords(Vector2I coords) => _cells.TryGetValue(coords, out var c) ? c.atlas : new Vector2I(-1, -1);
        public Collections.Array<Vector2I> GetUsedCells() => new(_cells.Keys);
        public Rect2I GetUsedRect()
        {
            if (_cells.Count == 0) return new Rect2I();
            int x0 = _cells.Keys.Min(k => k.X), y0 = _cells.Keys.Min(k => k.Y), x1 = _cells.Keys.Max(k => k.X), y1 = _cells.Keys.Max(k => k.Y);
            return new Rect2I(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }
        public Vector2 MapToLocal(Vector2I mapPosition) => new((mapPosition.X + 0.5f) * TileSet.TileSize.X, (mapPosition.Y + 0.5f) * TileSet.TileSize.Y);
        public Vector2I LocalToMap(Vector2 localPosition) => new((int)MathF.Floor(localPosition.X / TileSet.TileSize.X), (int)MathF.Floor(localPosition.Y / TileSet.TileSize.Y));
    }

    // ---- resources ----
    public partial class PackedScene : Resource
    {
        public enum GenEditState { Disabled = 0, Instance = 1, Main = 2, MainInherited = 3 }
        public Node Instantiate(GenEditState editState = GenEditState.Disabled)
        {
            GD.PushError($"Scene '{ResourcePath}' has no content to instantiate.");
            return null;
        }
        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Instantiate(editState);
    }

    public partial class Texture : Resource { }
    public partial class Texture2D : Texture
    {
        public virtual Vector2 GetSize() => Vector2.Zero;
    }
    public partial class CompressedTexture2D : Texture2D
    {
        private readonly Vector2 _size;
        public CompressedTexture2D() { }
        internal CompressedTexture2D(Vector2 size) { _size = size; }
        public override Vector2 GetSize() => _size;
    }
    public partial class AtlasTexture : Texture2D
    {
        public Texture2D Atlas { get; set; }
        public Rect2 Region { get; set; }
        public override Vector2 GetSize() => Region.Size;
    }

    public partial class SpriteFrames : Resource
    {
        private Dictionary<string, List<(Texture2D texture, float duration)>> _anims = new() { ["default"] = new() };
        internal override void CopyOwnData() => _anims = _anims.ToDictionary(a => a.Key, a => a.Value.ToList());
        private List<(Texture2D texture, float duration)> Anim(StringName anim)
        {
            if (_anims.TryGetValue(anim, out var l)) return l;
            GD.PushError($"Animation '{anim}' doesn't exist.");
            return new();
        }
        public bool HasAnimation(StringName anim) => _anims.ContainsKey(anim);
        public string[] GetAnimationNames() => _anims.Keys.ToArray();
        public int GetFrameCount(StringName anim) => Anim(anim).Count;
        public Texture2D GetFrameTexture(StringName anim, int idx) { var l = Anim(anim); return idx >= 0 && idx < l.Count ? l[idx].texture : null; }
        public void SetFrame(StringName anim, int idx, Texture2D texture, float duration = 1f)
        {
            var l = Anim(anim);
            if (idx >= 0 && idx < l.Count) l[idx] = (texture, duration); else GD.PushError($"Index p_idx = {idx} is out of bounds ({l.Count}).");
        }
    }

    public partial class Material : Resource { }
    public partial class Shader : Resource { public string Code { get; set; } = ""; }
    public partial class ShaderMaterial : Material
    {
        public ShaderMaterial() { }
        public Shader Shader { get; set; }
    }

    public partial class AudioStream : Resource { }
    public partial class AudioStreamMP3 : AudioStream { public bool Loop { get; set; } }
    public partial class AudioStreamOggVorbis : AudioStream { public bool Loop { get; set; } }
    public partial class AudioStreamWav : AudioStream { }

    // ---- input: no device here, so nothing is ever pressed; the input map is read from project.godot ----
    public enum MouseButton : long { None = 0, Left = 1, Right = 2, Middle = 3, WheelUp = 4, WheelDown = 5, WheelLeft = 6, WheelRight = 7, Xbutton1 = 8, Xbutton2 = 9 }
    public enum Key : long { None = 0, Special = 4194304, Escape = 4194305, Tab = 4194306, Backspace = 4194308, Enter = 4194309, Left = 4194319, Up = 4194320, Right = 4194321, Down = 4194322, Shift = 4194325, Ctrl = 4194326, Meta = 4194327, Alt = 4194328, Space = 32, Minus = 45, Equal = 61 }

    public partial class InputEvent : Resource
    {
        public virtual bool IsPressed() => false;
        public virtual string AsText() => "";
        public bool IsAction(StringName action, bool exactMatch = false) => InputMap.Matches(action, this);
        public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => IsPressed() && IsAction(action);
    }
    public partial class InputEventFromWindow : InputEvent { }
    public partial class InputEventWithModifiers : InputEventFromWindow { public bool ShiftPressed { get; set; } public bool CtrlPressed { get; set; } public bool AltPressed { get; set; } }
    public partial class InputEventKey : InputEventWithModifiers
    {
        public bool Pressed { get; set; }
        public Key Keycode { get; set; }
        public Key PhysicalKeycode { get; set; }
        public long Unicode { get; set; }
        public override bool IsPressed() => Pressed;
        private static string KeyName(Key k) => (long)k is >= 33 and <= 126 && k != Key.Minus && k != Key.Equal ? ((char)(long)k).ToString().ToUpperInvariant() : k.ToString();
        public override string AsText()
        {
            var mods = (CtrlPressed ? "Ctrl+" : "") + (AltPressed ? "Alt+" : "") + (ShiftPressed ? "Shift+" : "");
            return Keycode != Key.None ? mods + KeyName(Keycode) : PhysicalKeycode != Key.None ? mods + KeyName(PhysicalKeycode) + " (Physical)" : "";
        }
    }
    public partial class InputEventMouse : InputEventWithModifiers { public Vector2 Position { get; set; } public Vector2 GlobalPosition { get; set; } }
    public partial class InputEventMouseButton : InputEventMouse
    {
        public MouseButton ButtonIndex { get; set; }
        public bool Pressed { get; set; }
        public override bool IsPressed() => Pressed;
        public override string AsText() => ButtonIndex.ToString() + " Mouse Button";
    }
    public partial class InputEventScreenTouch : InputEventFromWindow { public int Index { get; set; } public Vector2 Position { get; set; } public bool Pressed { get; set; } public override bool IsPressed() => Pressed; }
    public partial class InputEventScreenDrag : InputEventFromWindow { public int Index { get; set; } public Vector2 Position { get; set; } public Vector2 Relative { get; set; } }

    public static partial class Input
    {
        public enum CursorShape { Arrow = 0, Ibeam = 1, PointingHand = 2, Cross = 3, Wait = 4, Busy = 5, Drag = 6, CanDrop = 7, Forbidden = 8, Vsize = 9, Hsize = 10, Bdiagsize = 11, Fdiagsize = 12, Move = 13, Vsplit = 14, Hsplit = 15, Help = 16 }
        public static bool IsActionPressed(StringName action, bool exactMatch = false) => false;
        public static bool IsAnythingPressed() => false;
        public static bool IsMouseButtonPressed(MouseButton button) => false;
        /// <summary>The image the window shows for each cursor shape; a null image gives the shape back to the system.</summary>
        internal static readonly Dictionary<CursorShape, Resource> CustomCursors = new();
        public static void SetCustomMouseCursor(Resource image, CursorShape shape = CursorShape.Arrow, Vector2? hotspot = null)
        {
            if (image == null) CustomCursors.Remove(shape); else CustomCursors[shape] = image;
        }
    }

    public static partial class InputMap
    {
        private static readonly Dictionary<string, List<InputEvent>> Actions = new();

        /// <summary>Reads the key and mouse-button events of each [input] action of project.godot.</summary>
        internal static void Load()
        {
            Actions.Clear();
            foreach (var (name, raw) in ProjectSettings.Raw.Where(kv => kv.Key.StartsWith("input/")))
            {
                var events = new List<InputEvent>();
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(raw, @"Object\((InputEvent\w+),([^)]*)\)"))
                {
                    var props = System.Text.RegularExpressions.Regex.Matches(m.Groups[2].Value, "\"(\\w+)\":([^,]+)").ToDictionary(p => p.Groups[1].Value, p => p.Groups[2].Value.Trim());
                    long L(string k) => props.TryGetValue(k, out var v) && long.TryParse(v, out var l) ? l : 0;
                    if (m.Groups[1].Value == "InputEventKey")
                        events.Add(new InputEventKey { Keycode = (Key)L("keycode"), PhysicalKeycode = (Key)L("physical_keycode"), Unicode = L("unicode") });
                    else if (m.Groups[1].Value == "InputEventMouseButton")
                        events.Add(new InputEventMouseButton { ButtonIndex = (MouseButton)L("button_index") });
                }
                Actions[name["input/".Length..]] = events;
            }
        }

        public static Collections.Array<InputEvent> ActionGetEvents(StringName action)
        {
            if (Actions.TryGetValue(action, out var l)) return new(l);
            GD.PushError($"Request for nonexistent InputMap action '{action}'.");
            return new();
        }

        internal static bool Matches(StringName action, InputEvent e) =>
            Actions.TryGetValue(action, out var l) && l.Any(a => (a, e) switch
            {
                (InputEventKey k, InputEventKey x) => (k.Keycode != Key.None && k.Keycode == x.Keycode) || (k.PhysicalKeycode != Key.None && k.PhysicalKeycode == x.PhysicalKeycode),
                (InputEventMouseButton b, InputEventMouseButton x) => b.ButtonIndex == x.ButtonIndex,
                _ => false,
            });
    }
}
