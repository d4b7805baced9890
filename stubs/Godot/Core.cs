// Stands in for the Godot engine's C# API (GodotSharp): StringName, NodePath, Variant, Callable, GodotObject
// (signals, calls and properties by name), the attributes the game's scripts carry, and Error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public enum Error { Ok = 0, Failed = 1, Unavailable = 2, Unconfigured = 3, Unauthorized = 4, ParameterRangeError = 5, OutOfMemory = 6, FileNotFound = 7, FileBadDrive = 8, FileBadPath = 9, FileNoPermission = 10, FileAlreadyInUse = 11, FileCantOpen = 12, FileCantWrite = 13, FileCantRead = 14, FileUnrecognized = 15, FileCorrupt = 16, FileMissingDependencies = 17, FileEof = 18, CantOpen = 19, CantCreate = 20, QueryFailed = 21, AlreadyInUse = 22, Locked = 23, Timeout = 24, CantConnect = 25, CantResolve = 26, ConnectionError = 27, CantAcquireResource = 28, CantFork = 29, InvalidData = 30, InvalidParameter = 31, AlreadyExists = 32, DoesNotExist = 33, DatabaseCantRead = 34, DatabaseCantWrite = 35, CompilationFailed = 36, MethodNotFound = 37, LinkFailed = 38, ScriptFailed = 39, CyclicLink = 40, InvalidDeclaration = 41, DuplicateSymbol = 42, ParseError = 43, Busy = 44, Skip = 45, Help = 46, Bug = 47, PrinterOnFire = 48 }

    public enum PropertyHint { None = 0, Range = 1, Enum = 2, EnumSuggestion = 3, ExpEasing = 4, Link = 5, Flags = 6, File = 13, Dir = 14, ResourceType = 17, MultilineText = 18, Expression = 19, PlaceholderText = 20 }

    [AttributeUsage(AttributeTargets.Delegate)] public sealed class SignalAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { Hint = hint; HintString = hintString; }
        public PropertyHint Hint { get; }
        public string HintString { get; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ScriptPathAttribute : Attribute { public ScriptPathAttribute(string path) { Path = path; } public string Path { get; } }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string _s;
        public StringName() { _s = ""; }
        public StringName(string name) { _s = name ?? ""; }
        public bool IsEmpty => _s.Length == 0;
        public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
        public static implicit operator string(StringName from) => from?._s;
        public static bool operator ==(StringName left, StringName right) => left?._s == right?._s;
        public static bool operator !=(StringName left, StringName right) => !(left == right);
        public bool Equals(StringName other) => other is not null && other._s == _s;
        public override bool Equals(object obj) => obj is StringName s && s._s == _s;
        public override int GetHashCode() => _s.GetHashCode();
        public override string ToString() => _s;
    }

    public sealed class NodePath : IEquatable<NodePath>
    {
        private readonly string _p;
        public NodePath() { _p = ""; }
        public NodePath(string path) { _p = path ?? ""; }
        internal string NodePart => _p.Contains(':') ? _p[.._p.IndexOf(':')] : _p;
        internal string SubPart => _p.Contains(':') ? _p[(_p.IndexOf(':') + 1)..] : "";
        public static implicit operator NodePath(string from) => from == null ? null : new NodePath(from);
        public static implicit operator string(NodePath from) => from?._p;
        public bool Equals(NodePath other) => other is not null && other._p == _p;
        public override bool Equals(object obj) => obj is NodePath p && p._p == _p;
        public override int GetHashCode() => _p.GetHashCode();
        public override string ToString() => _p;
    }

    /// <summary>A value of one of the engine's types; numbers are kept as long (Int) or double (Float).</summary>
    public readonly partial struct Variant
    {
        public enum Type { Nil = 0, Bool = 1, Int = 2, Float = 3, String = 4, Vector2 = 5, Vector2I = 6, Rect2 = 7, Rect2I = 8, Vector3 = 9, Vector3I = 10, Transform2D = 11, Vector4 = 12, Vector4I = 13, Plane = 14, Quaternion = 15, Aabb = 16, Basis = 17, Transform3D = 18, Projection = 19, Color = 20, StringName = 21, NodePath = 22, Rid = 23, Object = 24, Callable = 25, Signal = 26, Dictionary = 27, Array = 28, PackedByteArray = 29, PackedInt32Array = 30, PackedInt64Array = 31, PackedFloat32Array = 32, PackedFloat64Array = 33, PackedStringArray = 34, PackedVector2Array = 35, PackedVector3Array = 36, PackedColorArray = 37, PackedVector4Array = 38, Max = 39 }

        private readonly object _o;
        private readonly Type _t;
        private Variant(object o, Type t) { _o = o; _t = t; }

        public Type VariantType => _t;
        public object Obj => _o;

        internal static Variant FromObject(object o) => o switch
        {
            null => default,
            Variant v => v,
            bool b => new Variant(b, Type.Bool),
            Enum e => new Variant(Convert.ToInt64(e, CultureInfo.InvariantCulture), Type.Int),
            sbyte or byte or short or ushort or int or uint or long or char => new Variant(Convert.ToInt64(o, CultureInfo.InvariantCulture), Type.Int),
            ulong u => new Variant(unchecked((long)u), Type.Int),
            float or double or decimal => new Variant(Convert.ToDouble(o, CultureInfo.InvariantCulture), Type.Float),
            string s => new Variant(s, Type.String),
            StringName s => new Variant(s, Type.StringName),
            NodePath p => new Variant(p, Type.NodePath),
            Vector2 => new Variant(o, Type.Vector2),
            Vector2I => new Variant(o, Type.Vector2I),
            Rect2 => new Variant(o, Type.Rect2),
            Rect2I => new Variant(o, Type.Rect2I),
            Color => new Variant(o, Type.Color),
            Callable => new Variant(o, Type.Callable),
            GodotObject => new Variant(o, Type.Object),
            Collections.Dictionary d => new Variant(d, Type.Dictionary),
            Collections.Array a => new Variant(a, Type.Array),
            Collections.IGenericGodotDictionary gd => new Variant(gd.Untyped, Type.Dictionary),
            Collections.IGenericGodotArray ga => new Variant(ga.Untyped, Type.Array),
            byte[] => new Variant(o, Type.PackedByteArray),
            int[] => new Variant(o, Type.PackedInt32Array),
            long[] => new Variant(o, Type.PackedInt64Array),
            float[] => new Variant(o, Type.PackedFloat32Array),
            double[] => new Variant(o, Type.PackedFloat64Array),
            string[] => new Variant(o, Type.PackedStringArray),
            Vector2[] => new Variant(o, Type.PackedVector2Array),
            Color[] => new Variant(o, Type.PackedColorArray),
            GodotObject[] objects => new Variant(new Collections.Array(objects.Select(g => FromObject(g))), Type.Array),
            _ => throw new ArgumentException($"Type {o.GetType()} can't be held by a Variant"),
        };

        private IEnumerable<Variant> Items() => _o switch
        {
            Collections.Array a => a,
            System.Array arr => arr.Cast<object>().Select(FromObject),
            _ => Enumerable.Empty<Variant>(),
        };

        /// <summary>Converts to a C# type as the engine's marshalling does (numbers across kinds, arrays across kinds).</summary>
        internal object ToType(System.Type t)
        {
            if (t == typeof(Variant)) return this;
            if (t == typeof(object)) return _o;
            var nt = Nullable.GetUnderlyingType(t);
            if (nt != null) return _t == Type.Nil ? null : ToType(nt);
            if (t.IsEnum) return Enum.ToObject(t, ToType(typeof(long)));
            if (t == typeof(bool)) return _t switch { Type.Bool => _o, Type.Int => (long)_o != 0, Type.Float => (double)_o != 0, Type.String => ((string)_o).Length > 0, Type.Nil => false, _ => _o != null };
            if (t.IsPrimitive)
            {
                double d = _t switch
                {
                    Type.Int => (long)_o,
                    Type.Float => (double)_o,
                    Type.Bool => (bool)_o ? 1 : 0,
                    Type.String => double.TryParse((string)_o, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : 0,
                    _ => 0,
                };
                long l = _t == Type.Int ? (long)_o : (long)d;
                unchecked
                {
                    if (t == typeof(double)) return d;
                    if (t == typeof(float)) return (float)d;
                    if (t == typeof(int)) return (int)l;
                    if (t == typeof(long)) return l;
                    if (t == typeof(uint)) return (uint)l;
                    if (t == typeof(ulong)) return (ulong)l;
                    if (t == typeof(short)) return (short)l;
                    if (t == typeof(ushort)) return (ushort)l;
                    if (t == typeof(byte)) return (byte)l;
                    if (t == typeof(sbyte)) return (sbyte)l;
                    return (char)l;
                }
            }
            if (t == typeof(string)) return _t switch { Type.Nil => "", Type.String => _o, _ => ToString() };
            if (t == typeof(StringName)) return new StringName(_t == Type.Nil ? "" : ToString());
            if (t == typeof(NodePath)) return new NodePath(_t == Type.Nil ? "" : ToString());
            if (t == typeof(Vector2) && _o is Vector2I vi) return (Vector2)vi;
            if (t == typeof(Vector2I) && _o is Vector2 vf) return new Vector2I((int)vf.X, (int)vf.Y);
            if (t == typeof(Collections.Dictionary)) return _o as Collections.Dictionary ?? new Collections.Dictionary();
            if (t == typeof(Collections.Array)) return _o as Collections.Array ?? new Collections.Array(Items());
            if (typeof(Collections.IGenericGodotArray).IsAssignableFrom(t)) return Activator.CreateInstance(t, ToType(typeof(Collections.Array)));
            if (typeof(Collections.IGenericGodotDictionary).IsAssignableFrom(t)) return Activator.CreateInstance(t, ToType(typeof(Collections.Dictionary)));
            if (t.IsArray && !t.IsInstanceOfType(_o))
            {
                var et = t.GetElementType();
                var items = Items().ToList();
                var arr = System.Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i].ToType(et), i);
                return arr;
            }
            if (_o != null && t.IsInstanceOfType(_o)) return _o;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        public T As<T>() => (T)ToType(typeof(T));
        public static Variant From<T>(in T from) => FromObject(from);

        public string AsString() => (string)ToType(typeof(string));
        public int[] AsInt32Array() => (int[])ToType(typeof(int[]));
        public string[] AsStringArray() => (string[])ToType(typeof(string[]));
        public Collections.Dictionary AsGodotDictionary() => (Collections.Dictionary)ToType(typeof(Collections.Dictionary));

        public static implicit operator Variant(bool from) => FromObject(from);
        public static implicit operator Variant(int from) => FromObject(from);
        public static implicit operator Variant(long from) => FromObject(from);
        public static implicit operator Variant(uint from) => FromObject(from);
        public static implicit operator Variant(float from) => FromObject(from);
        public static implicit operator Variant(double from) => FromObject(from);
        public static implicit operator Variant(string from) => FromObject(from);
        public static implicit operator Variant(Vector2 from) => FromObject(from);
        public static implicit operator Variant(Color from) => FromObject(from);
        public static implicit operator Variant(GodotObject from) => FromObject(from);
        public static implicit operator Variant(Collections.Dictionary from) => FromObject(from);
        public static implicit operator Variant(Collections.Array from) => FromObject(from);
        public static implicit operator Variant(byte[] from) => FromObject(from);
        public static implicit operator Variant(int[] from) => FromObject(from);
        public static implicit operator Variant(string[] from) => FromObject(from);

        public static explicit operator bool(Variant from) => (bool)from.ToType(typeof(bool));
        public static explicit operator int(Variant from) => (int)from.ToType(typeof(int));
        public static explicit operator long(Variant from) => (long)from.ToType(typeof(long));
        public static explicit operator uint(Variant from) => (uint)from.ToType(typeof(uint));
        public static explicit operator float(Variant from) => (float)from.ToType(typeof(float));
        public static explicit operator double(Variant from) => (double)from.ToType(typeof(double));
        public static explicit operator string(Variant from) => (string)from.ToType(typeof(string));
        public static explicit operator Vector2(Variant from) => (Vector2)from.ToType(typeof(Vector2));
        public static explicit operator Color(Variant from) => (Color)from.ToType(typeof(Color));
        public static explicit operator Collections.Dictionary(Variant from) => (Collections.Dictionary)from.ToType(typeof(Collections.Dictionary));
        public static explicit operator Collections.Array(Variant from) => (Collections.Array)from.ToType(typeof(Collections.Array));

        internal static string Num(double d) => double.IsInfinity(d) ? (d > 0 ? "inf" : "-inf") : double.IsNaN(d) ? "nan"
            : d == Math.Floor(d) && Math.Abs(d) < 1e15 ? d.ToString("0.0", CultureInfo.InvariantCulture) : d.ToString("0.##############", CultureInfo.InvariantCulture);

        public override string ToString() => _t switch
        {
            Type.Nil => "<null>",
            Type.Bool => (bool)_o ? "true" : "false",
            Type.Int => ((long)_o).ToString(CultureInfo.InvariantCulture),
            Type.Float => Num((double)_o),
            Type.Dictionary or Type.Array => Json.Stringify(this),
            _ when _o is System.Array a => "[" + string.Join(", ", a.Cast<object>().Select(x => FromObject(x).ToString())) + "]",
            _ => _o.ToString(),
        };

        internal bool SameAs(Variant other) => _t == other._t && Equals(_o, other._o);
        internal int Hash() => _o?.GetHashCode() ?? 0;
    }

    /// <summary>A method to call later: a C# delegate, or a method name on an object.</summary>
    public readonly struct Callable : IEquatable<Callable>
    {
        public Delegate Delegate { get; }
        public GodotObject Target { get; }
        public StringName Method { get; }

        public Callable(GodotObject target, StringName method) { Target = target; Method = method; Delegate = null; }
        private Callable(Delegate d) { Delegate = d; Target = d?.Target as GodotObject; Method = d?.Method.Name; }

        public static Callable From(Action action) => new(action);
        public static Callable From<T0>(Action<T0> action) => new(action);
        public static Callable From<T0, T1>(Action<T0, T1> action) => new(action);
        public static Callable From<T0, T1, T2>(Action<T0, T1, T2> action) => new(action);
        public static Callable From<T0, T1, T2, T3>(Action<T0, T1, T2, T3> action) => new(action);
        public static Callable From<TResult>(Func<TResult> func) => new(func);
        public static Callable From<T0, TResult>(Func<T0, TResult> func) => new(func);
        /// <summary>Used by the generated signal events, whose handlers are the scripts' own delegate types.</summary>
        public static Callable FromDelegate(Delegate d) => new(d);


        public Variant Call(params Variant[] args)
        {
            if (Delegate == null) return Target == null ? default : Target.Call(Method, args);
            var ps = Delegate.Method.GetParameters();
            if (ps.Length != args.Length)
            {
                GD.PushError($"Invalid call to {Delegate.Method.Name}: expected {ps.Length} arguments, got {args.Length}.");
                return default;
            }
            var converted = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) converted[i] = args[i].ToType(ps[i].ParameterType);
            try { return Variant.FromObject(Delegate.DynamicInvoke(converted)); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public void CallDeferred(params Variant[] args) { var self = this; EngineHost.Defer(Target, () => self.Call(args)); }

        public bool Equals(Callable other) => Delegate != null ? Equals(Delegate, other.Delegate) : other.Delegate == null && Target == other.Target && Method == other.Method;
        public override bool Equals(object obj) => obj is Callable c && Equals(c);
        public override int GetHashCode() => Delegate?.GetHashCode() ?? HashCode.Combine(Target, Method);
    }

    public partial class GodotObject : IDisposable
    {
        [Flags] public enum ConnectFlags { Deferred = 1, Persist = 2, OneShot = 4, ReferenceCounted = 8 }
        public class SignalName { }

        private static ulong _nextId = 1;
        private readonly ulong _id = _nextId++;
        private bool _freed;
        private Dictionary<string, List<(Callable callable, uint flags)>> _connections;
        private HashSet<string> _userSignals;

        public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance._freed;
        internal bool Freed => _freed;
        public void Free() => FreeObject();
        internal virtual void FreeObject() { _freed = true; _connections = null; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Dispose does nothing in this stub, so IsInstanceValid still returns true afterwards,
        /// while in Godot a disposed wrapper drops its native pointer and counts as invalid.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
        public virtual bool IsQueuedForDeletion() => false;

        /// <summary>The name of the engine class this object is (the nearest class of this stand-in).</summary>
        public string GetClass()
        {
            var t = GetType();
            while (t.Assembly != typeof(GodotObject).Assembly) t = t.BaseType;
            return t.Name == nameof(GodotObject) ? "Object" : t.Name;
        }
        public override string ToString() => $"<{GetClass()}#{_id}>";

        // ---- signals ----
        private static readonly Dictionary<System.Type, HashSet<string>> SignalCache = new();
        private static HashSet<string> DeclaredSignals(System.Type type)
        {
            lock (SignalCache)
            {
                if (SignalCache.TryGetValue(type, out var set)) return set;
                set = new HashSet<string>();
                for (var t = type; t != null; t = t.BaseType)
                {
                    var nested = t.GetNestedType("SignalName", BindingFlags.Public | BindingFlags.NonPublic);
                    if (nested == null) continue;
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                        if (f.FieldType == typeof(StringName) && f.GetValue(null) is StringName n) set.Add(n);
                }
                return SignalCache[type] = set;
            }
        }

        public bool HasSignal(StringName signal) => DeclaredSignals(GetType()).Contains(signal) || (_userSignals?.Contains(signal) ?? false);
        /// <summary>
        /// The arguments list is ignored here, whereas Godot records it as the new signal's
        /// parameter list.
        /// </summary>
        public void AddUserSignal(string signal, Collections.Array arguments = null) => (_userSignals ??= new()).Add(signal);

        public Error Connect(StringName signal, Callable callable, uint flags = 0)
        {
            if (!HasSignal(signal))
            {
                GD.PushError($"In Object of type '{GetClass()}': Attempt to connect nonexistent signal '{signal}' to callable '{callable.Method}'.");
                return Error.InvalidParameter;
            }
            var list = (_connections ??= new()).TryGetValue(signal, out var l) ? l : _connections[signal] = new();
            if (list.Any(c => c.callable.Equals(callable)))
            {
                // A repeated reference-counted connection returns Ok here without keeping a count,
                // so one Disconnect removes it, whereas Godot counts each connect and keeps the
                // connection until it has been disconnected as many times.
                if ((flags & (uint)ConnectFlags.ReferenceCounted) != 0) return Error.Ok;
                GD.PushError($"Signal '{signal}' is already connected to given callable '{callable.Method}' in that object.");
                return Error.InvalidParameter;
            }
            list.Add((callable, flags));
            return Error.Ok;
        }

        public void Disconnect(StringName signal, Callable callable)
        {
            if (_connections == null || !_connections.TryGetValue(signal, out var list) || list.RemoveAll(c => c.callable.Equals(callable)) == 0)
                GD.PushError($"Attempt to disconnect a nonexistent connection from '{this}'. Signal: '{signal}', callable: '{callable.Method}'.");
        }

        public bool IsConnected(StringName signal, Callable callable) =>
            _connections != null && _connections.TryGetValue(signal, out var list) && list.Any(c => c.callable.Equals(callable));

        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            if (_connections == null || !_connections.TryGetValue(signal, out var list)) return HasSignal(signal) ? Error.Ok : Error.Unavailable;
            foreach (var (callable, flags) in list.ToArray())
            {
                if ((flags & (uint)ConnectFlags.OneShot) != 0) list.RemoveAll(c => c.callable.Equals(callable));
                if (callable.Target != null && !IsInstanceValid(callable.Target)) continue;
                if ((flags & (uint)ConnectFlags.Deferred) != 0) callable.CallDeferred(args);
                else EngineHost.Guard(() => callable.Call(args));
            }
            return Error.Ok;
        }

        // ---- calls and properties by name (private members included, as the engine sees a script's methods) ----
        private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Pascal turns snake_case into PascalCase ("is_on_floor" gives "IsOnFloor"). FindMethod
        /// and FindMember try this form after the name as given, so a script's own C# members are
        /// found by snake_case names here too, which Godot does not do for C# script members.
        /// </summary>
        internal static string Pascal(string name) => string.Concat(name.Split('_', StringSplitOptions.RemoveEmptyEntries).Select(p => char.ToUpperInvariant(p[0]) + p[1..]));

        private MethodInfo FindMethod(string name, int argc)
        {
            foreach (var n in new[] { name, Pascal(name) })
                for (var t = GetType(); t != null; t = t.BaseType)
                    foreach (var m in t.GetMethods(Inst))
                        if (m.Name == n && !m.IsGenericMethodDefinition && argc <= m.GetParameters().Length && argc >= m.GetParameters().Count(p => !p.IsOptional))
                            return m;
            return null;
        }

        public bool HasMethod(StringName method) => FindMethod(method, 0) != null || GetType().GetMethods(Inst | BindingFlags.FlattenHierarchy).Any(m => m.Name == method || m.Name == Pascal(method));

        public Variant Call(StringName method, params Variant[] args)
        {
            var m = FindMethod(method, args.Length);
            if (m == null)
            {
                GD.PushError($"Invalid call. Nonexistent function '{method}' in base '{GetClass()}'.");
                return default;
            }
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? args[i].ToType(ps[i].ParameterType) : ps[i].DefaultValue;
            try { return Variant.FromObject(m.Invoke(this, values)); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public Variant CallDeferred(StringName method, params Variant[] args)
        {
            EngineHost.Defer(this, () => Call(method, args));
            return default;
        }

        private MemberInfo FindMember(string name)
        {
            foreach (var n in new[] { name, Pascal(name) })
                for (var t = GetType(); t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(n, Inst);
                    if (p != null && p.GetIndexParameters().Length == 0) return p;
                    var f = t.GetField(n, Inst);
                    if (f != null) return f;
                }
            return null;
        }

        internal virtual bool GetSpecial(string name, out Variant value) { value = default; return false; }
        internal virtual bool SetSpecial(string name, Variant value) => false;

        public Variant Get(StringName property)
        {
            if (GetSpecial(property, out var special)) return special;
            return FindMember(property) switch
            {
                PropertyInfo p when p.CanRead => Variant.FromObject(p.GetValue(this)),
                FieldInfo f => Variant.FromObject(f.GetValue(this)),
                _ => default,
            };
        }

        public void Set(StringName property, Variant value)
        {
            if (SetSpecial(property, value)) return;
            switch (FindMember(property))
            {
                case PropertyInfo p when p.CanWrite: p.SetValue(this, value.ToType(p.PropertyType)); break;
                case FieldInfo f: f.SetValue(this, value.ToType(f.FieldType)); break;
            }
        }

        /// <summary>A property with an optional component path, as "modulate:a" or "size:y".</summary>
        public Variant GetIndexed(NodePath propertyPath)
        {
            var value = Get(propertyPath.NodePart);
            foreach (var part in propertyPath.SubPart.Split(':', StringSplitOptions.RemoveEmptyEntries)) value = Component(value, part);
            return value;
        }

        public void SetIndexed(NodePath propertyPath, Variant value)
        {
            var sub = propertyPath.SubPart;
            if (sub.Length == 0) { Set(propertyPath.NodePart, value); return; }
            var whole = Get(propertyPath.NodePart);
            float f = (float)value;
            // Only Vector2, Vector2I and Color are handled here. Any sub-name other than "x"
            // writes y, and any other than "r", "g" or "b" writes alpha. For other property types
            // nothing is set and no error is raised, whereas Godot sets the named component of any
            // indexable type, such as Rect2 or Vector3, and does not treat unknown names as y or
            // alpha.
            object o = whole.Obj switch
            {
                Vector2 v => sub == "x" ? new Vector2(f, v.Y) : new Vector2(v.X, f),
                Vector2I v => sub == "x" ? new Vector2I((int)f, v.Y) : new Vector2I(v.X, (int)f),
                Color c => sub switch { "r" => new Color(f, c.G, c.B, c.A), "g" => new Color(c.R, f, c.B, c.A), "b" => new Color(c.R, c.G, f, c.A), _ => new Color(c.R, c.G, c.B, f) },
                _ => null,
            };
            if (o != null) Set(propertyPath.NodePart, Variant.FromObject(o));
        }

        /// <summary>
        /// In the same way, a Vector2 part other than "x" reads y, and a Color part other than "r",
        /// "g" or "b" reads alpha. Other types give a null Variant here, where Godot reads the
        /// named component of any indexable type.
        /// </summary>
        private static Variant Component(Variant v, string part) => v.Obj switch
        {
            Vector2 x => part == "x" ? x.X : x.Y,
            Vector2I x => part == "x" ? x.X : x.Y,
            Color c => part switch { "r" => c.R, "g" => c.G, "b" => c.B, _ => c.A },
            Collections.Dictionary d => d.TryGetValue(part, out var r) ? r : default,
            _ => default,
        };
    }

    public partial class RefCounted : GodotObject { }

    public partial class Resource : RefCounted
    {
        public new class SignalName : RefCounted.SignalName { }
        public string ResourcePath { get; set; } = "";
        /// <summary>
        /// The subresources argument is ignored, so nested resources stay shared with the original,
        /// whereas Godot copies them when it is true.
        /// </summary>
        public Resource Duplicate(bool subresources = false) { var r = (Resource)MemberwiseClone(); r.ResourcePath = ""; r.CopyOwnData(); return r; }
        /// <summary>A copy holds its own lists, as the engine copies a resource's array properties.</summary>
        internal virtual void CopyOwnData() { }
    }
}
