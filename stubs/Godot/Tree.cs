// Stands in for the Godot engine's scene tree: Node (names, paths, children, _Ready order, QueueFree),
// SceneTree (frames, pause, deferred calls, scene change), Viewport/Window, Timer and Tween, and EngineHost,
// the part of the engine that starts the tree and steps its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot
{
    /// <summary>The engine's own loop: starts the tree for a project folder and a user folder, steps frames.</summary>
    public static class EngineHost
    {
        private static readonly Queue<(GodotObject target, Action call)> Deferred = new();
        private static readonly List<Node> DeleteQueue = new();
        internal static string ResDir { get; private set; } = Directory.GetCurrentDirectory();
        internal static string UserDir { get; private set; } = Path.Combine(Path.GetTempPath(), "godot-user");

        /// <summary>Reads project.godot and what it names (translations, bus layout, input map), then makes a new tree.</summary>
        public static SceneTree Start(string projectDir, string userDir)
        {
            ResDir = Path.GetFullPath(projectDir);
            UserDir = Path.GetFullPath(userDir);
            Directory.CreateDirectory(UserDir);
            System.Diagnostics.Trace.Listeners.Clear();
            System.Diagnostics.Trace.Listeners.Add(new AssertListener());
            Deferred.Clear();
            DeleteQueue.Clear();
            ProjectSettings.Load(Path.Combine(ResDir, "project.godot"));
            ResourceLoader.ClearCache();
            Engine.Reset();
            TranslationServer.Load();
            AudioServer.Load();
            InputMap.Load();
            Input.CustomCursors.Clear();
            var tree = new SceneTree();
            Engine.MainLoop = tree;
            return tree;
        }

        /// <summary>One frame: processing, timers, HTTP, tweens, then deferred calls, then the nodes queued for deletion.</summary>
        public static void Iterate(double delta) => (Engine.GetMainLoop() as SceneTree)?.Step(delta);

        /// <summary>The image the window shows for a cursor shape (null: the system's own cursor).</summary>
        public static Resource CustomCursor(Input.CursorShape shape) => Input.CustomCursors.GetValueOrDefault(shape);

        internal static void Defer(GodotObject target, Action call) => Deferred.Enqueue((target, call));

        internal static void QueueDelete(Node node) { if (!DeleteQueue.Contains(node)) DeleteQueue.Add(node); }

        internal static void Flush()
        {
            while (Deferred.Count > 0)
            {
                var (target, call) = Deferred.Dequeue();
                if (target == null || GodotObject.IsInstanceValid(target)) Guard(call);
            }
            var doomed = DeleteQueue.ToList();
            DeleteQueue.Clear();
            foreach (var n in doomed) n.Free();
        }

        /// <summary>The engine prints a failed Debug.Assert and goes on (the default listener would end the process).</summary>
        private sealed class AssertListener : System.Diagnostics.TraceListener
        {
            public override void Write(string message) => Console.Error.Write(message);
            public override void WriteLine(string message) => Console.Error.WriteLine(message);
            public override void Fail(string message, string detailMessage) => GD.PushError($"Assertion failed: {message} {detailMessage}".TrimEnd());
        }

        /// <summary>What the engine does with an exception thrown by a script's callback: print it and go on.</summary>
        internal static void Guard(Action call)
        {
            try { call(); }
            catch (Exception e) { GD.PushError(e.ToString()); }
        }
    }

    public partial class MainLoop : GodotObject { }

    public partial class Node : GodotObject
    {
        public enum InternalMode { Disabled = 0, Front = 1, Back = 2 }
        public enum ProcessModeEnum { Inherit = 0, Pausable = 1, WhenPaused = 2, Always = 3, Disabled = 4 }
        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName Ready = "ready", TreeEntered = "tree_entered", TreeExiting = "tree_exiting", TreeExited = "tree_exited",
                ChildEnteredTree = "child_entered_tree", ChildExitingTree = "child_exiting_tree";
        }
        public event Action Ready { add => Connect(SignalName.Ready, Callable.From(value)); remove => Disconnect(SignalName.Ready, Callable.From(value)); }

        private static int _autoName;
        private StringName _name = "";
        private Node _parent;
        private readonly List<Node> _children = new();
        private SceneTree _tree;
        private bool _readyDone, _queued;

        public Node() { }

        public StringName Name
        {
            get => _name;
            set
            {
                string n = value ?? "";
                if (_parent != null)
                    for (int i = 2; _parent._children.Any(c => c != this && c._name == n); i++) n = (string)value + i;
                _name = n;
            }
        }
        public string SceneFilePath { get; set; } = "";
        public ProcessModeEnum ProcessMode { get; set; }
        public Node Owner { get; set; }
        public bool UniqueNameInOwner { get; set; }

        public virtual void _EnterTree() { }
        public virtual void _ExitTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _PhysicsProcess(double delta) { }
        public virtual void _Input(InputEvent @event) { }
        public virtual void _UnhandledInput(InputEvent @event) { }

        /// <summary>Per-frame work of the engine's own node classes (a timer counting down, a request finishing).</summary>
        internal virtual void EngineProcess(double delta) { }
        internal virtual void EngineReady() { }

        public bool IsInsideTree() => _tree != null;
        public override bool IsQueuedForDeletion() => _queued;

        public SceneTree GetTree()
        {
            if (_tree == null) GD.PushError($"Parameter \"data.tree\" is null: '{Name}' is not inside the scene tree.");
            return _tree;
        }

        public Viewport GetViewport()
        {
            // The parent chain is walked whether or not the node is in a tree, so a detached
            // subtree under a Viewport still finds it. Godot returns null for a node that is not
            // inside the tree.
            for (var n = this; n != null; n = n._parent) if (n is Viewport v) return v;
            return null;
        }


        public NodePath GetPath()
        {
            if (_tree == null) { GD.PushError("Cannot get path of node as it is not in a scene tree."); return new NodePath(""); }
            var names = new List<string>();
            for (var n = this; n != null; n = n._parent) names.Insert(0, n.Name);
            return "/" + string.Join("/", names);
        }

        // ---- children ----
        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            if (node == null) { GD.PushError("Parameter \"p_child\" is null."); return; }
            if (node == this) { GD.PushError($"Can't add child '{node.Name}' to itself."); return; }
            if (node._parent != null)
            {
                GD.PushError($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");
                return;
            }
            string n = node._name;
            if (n.Length == 0) n = "@" + node.GetClass() + "@" + ++_autoName;
            if (_children.Any(c => c._name == n))
                n = forceReadableName ? Enumerable.Range(2, int.MaxValue - 2).Select(i => n + i).First(x => _children.All(c => c._name != x)) : "@" + n + "@" + ++_autoName;
            node._name = n;
            node._parent = this;
            // The internal argument is never read here, so the child always joins the ordinary
            // children at the end. Godot keeps Front and Back internal children apart and leaves
            // them out of GetChildren and GetChildCount unless includeInternal is true.
            _children.Add(node);
            if (_tree != null)
            {
                node.EnterTree(_tree);
                EmitSignal(SignalName.ChildEnteredTree, node);
                node.ReadyPass();
            }
        }


        public void RemoveChild(Node node)
        {
            if (node == null || node._parent != this)
            {
                GD.PushError($"Cannot remove child '{node?.Name}' as it is not a child of '{Name}'.");
                return;
            }
            if (node._tree != null) { EmitSignal(SignalName.ChildExitingTree, node); node.ExitTree(); }
            _children.Remove(node);
            node._parent = null;
        }


        internal void EnterTree(SceneTree tree)
        {
            _tree = tree;
            EngineHost.Guard(_EnterTree);
            EmitSignal(SignalName.TreeEntered);
            foreach (var c in _children.ToList()) if (c._parent == this) c.EnterTree(tree);
        }

        /// <summary>Children are readied before their parent, and each node only once.</summary>
        internal void ReadyPass()
        {
            foreach (var c in _children.ToList()) if (c._parent == this && c._tree != null) c.ReadyPass();
            if (_readyDone || _tree == null) return;
            _readyDone = true;
            EngineHost.Guard(_Ready);
            EngineReady();
            EmitSignal(SignalName.Ready);
        }

        private void ExitTree()
        {
            EmitSignal(SignalName.TreeExiting);
            foreach (var c in _children.ToList()) c.ExitTree();
            EngineHost.Guard(_ExitTree);
            _tree = null;
            EmitSignal(SignalName.TreeExited);
        }

        public Node GetParent() => _parent;
        public T GetParent<T>() where T : class => (T)(object)_parent;
        /// <summary>
        /// includeInternal is ignored here and in GetChildren and GetChild, since every child in
        /// this stub is an ordinary one.
        /// </summary>
        public int GetChildCount(bool includeInternal = false) => _children.Count;
        public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);
        public Node GetChild(int idx, bool includeInternal = false)
        {
            if (idx < 0) idx += _children.Count;
            if (idx < 0 || idx >= _children.Count) { GD.PushError($"Index p_index = {idx} is out of bounds ({_children.Count})."); return null; }
            return _children[idx];
        }
        public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx, includeInternal);

        public void MoveChild(Node childNode, int toIndex)
        {
            if (childNode?._parent != this) { GD.PushError("Parameter \"p_child\" is not a child of this node."); return; }
            _children.Remove(childNode);
            if (toIndex < 0) toIndex += _children.Count + 1;
            // An index past either end is clamped here, so the child lands first or last. Godot
            // reports an out-of-bounds error and leaves the child where it was.
            _children.Insert(Math.Clamp(toIndex, 0, _children.Count), childNode);
        }

        // ---- paths ----
        private Node Resolve(NodePath path)
        {
            string p = path?.NodePart ?? "";
            if (p.Length == 0) return null;
            Node cur = this;
            if (p.StartsWith('/'))
            {
                if (_tree == null) return null;
                cur = null;
            }
            foreach (var part in p.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (cur == null) { cur = part == _tree.Root.Name ? _tree.Root : null; if (cur == null) return null; continue; }
                if (part == ".") continue;
                if (part == "..") { cur = cur._parent; if (cur == null) return null; continue; }
                cur = part.StartsWith('%') ? cur.FindUnique(part[1..]) : cur._children.FirstOrDefault(c => c._name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        private Node FindUnique(string name)
        {
            var owner = Owner ?? this;
            var stack = new Stack<Node>(owner._children);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                if (n._name == name && n.UniqueNameInOwner) return n;
                foreach (var c in n._children) stack.Push(c);
            }
            return null;
        }

        public Node GetNode(NodePath path)
        {
            var n = Resolve(path);
            if (n == null) GD.PushError($"Node not found: \"{path}\" (relative to \"{(_tree != null ? GetPath() : Name)}\").");
            return n;
        }
        public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);
        public T GetNodeOrNull<T>(NodePath path) where T : class => Resolve(path) as T;

        // ---- lifetime ----
        public void QueueFree()
        {
            if (Freed) return;
            _queued = true;
            EngineHost.QueueDelete(this);
        }

        internal override void FreeObject()
        {
            if (Freed) return;
            _parent?.RemoveChild(this);
            foreach (var c in _children.ToList()) { c._parent = null; c.FreeObject(); }
            _children.Clear();
            base.FreeObject();
        }

        /// <summary>A new node of the same class with the same engine and exported properties and copies of the children.</summary>
        public Node Duplicate(int flags = 15)
        {
            var copy = (Node)Activator.CreateInstance(GetType(), true);
            for (var t = GetType(); t != typeof(GodotObject); t = t.BaseType)
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && (t.Assembly == typeof(Node).Assembly || p.IsDefined(typeof(ExportAttribute))) && p.Name != nameof(Owner))
                        p.SetValue(copy, p.GetValue(this));
            copy._name = _name;
            // flags is only handed down to the children's copies and changes nothing in this stub.
            // Godot uses it to choose whether signals, groups and scripts are copied.
            foreach (var c in _children) copy.AddChild(c.Duplicate(flags));
            return copy;
        }

        // ---- processing ----
        private static readonly Dictionary<Type, (bool process, bool physics)> Overrides = new();
        internal (bool process, bool physics) Overridden()
        {
            var t = GetType();
            lock (Overrides)
            {
                if (!Overrides.TryGetValue(t, out var o))
                    Overrides[t] = o = (t.GetMethod(nameof(_Process))!.DeclaringType != typeof(Node), t.GetMethod(nameof(_PhysicsProcess))!.DeclaringType != typeof(Node));
                return o;
            }
        }

        private ProcessModeEnum EffectiveMode()
        {
            for (var n = this; n != null; n = n._parent) if (n.ProcessMode != ProcessModeEnum.Inherit) return n.ProcessMode;
            return ProcessModeEnum.Pausable;
        }

        /// <summary>Whether the node runs this frame, given the tree's pause and the node's process mode.</summary>
        public bool CanProcess()
        {
            if (_tree == null) return false;
            var m = EffectiveMode();
            return _tree.Paused ? m is ProcessModeEnum.WhenPaused or ProcessModeEnum.Always : m is ProcessModeEnum.Pausable or ProcessModeEnum.Always;
        }

        internal void CollectTree(List<Node> into) { into.Add(this); foreach (var c in _children) c.CollectTree(into); }

        public Tween CreateTween()
        {
            var t = new Tween(this);
            _tree?.AddTween(t);
            return t;
        }

        public string Tr(StringName message, StringName context = null) => TranslationServer.Translate(message, context);
    }

    public partial class SceneTree : MainLoop
    {
        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName ProcessFrame = "process_frame", PhysicsFrame = "physics_frame";
        }

        private readonly List<Tween> _tweens = new();
        private long _frame;

        public Window Root { get; }
        public Node CurrentScene { get; set; }
        public bool Paused { get; set; }

        public SceneTree()
        {
            Root = new Window { Name = "root" };
            Root.Enter(this);
        }

        public long GetFrame() => _frame;

        public Tween CreateTween() { var t = new Tween(null); AddTween(t); return t; }
        internal void AddTween(Tween t) { t.CreatedFrame = _frame; _tweens.Add(t); }

        /// <summary>Loads the scene file and puts it in place of the current scene at the end of the frame.</summary>
        public Error ChangeSceneToFile(string path)
        {
            var scene = ResourceLoader.Load<PackedScene>(path);
            if (scene == null)
            {
                GD.PushError($"Condition \"new_scene.is_null()\" is true: scene '{path}' could not be loaded. Returning: ERR_CANT_OPEN");
                return Error.CantOpen;
            }
            return ChangeSceneToPacked(scene);
        }

        public Error ChangeSceneToPacked(PackedScene packedScene)
        {
            var node = packedScene?.Instantiate();
            if (node == null) return Error.CantCreate;
            EngineHost.Defer(null, () =>
            {
                CurrentScene?.Free();
                Root.AddChild(node);
                CurrentScene = node;
            });
            return Error.Ok;
        }

        internal void Step(double delta)
        {
            // Each Step runs exactly one physics pass with the same delta as the process pass.
            // Godot runs physics at its own fixed tick rate, giving zero, one or several physics
            // frames per process frame, each with a fixed delta.
            EmitSignal(SignalName.PhysicsFrame);
            var nodes = new List<Node>();
            Root.CollectTree(nodes);
            foreach (var n in nodes)
                if (!n.Freed && n.CanProcess() && n.Overridden().physics) EngineHost.Guard(() => n._PhysicsProcess(delta));
            EmitSignal(SignalName.ProcessFrame);
            foreach (var n in nodes)
            {
                if (n.Freed || !n.CanProcess()) continue;
                n.EngineProcess(delta);
                if (n.Overridden().process) EngineHost.Guard(() => n._Process(delta));
            }
            foreach (var t in _tweens.ToList())
                if (t.CreatedFrame < _frame && !t.Advance(delta)) _tweens.Remove(t);
            EngineHost.Flush();
            _frame++;
        }
    }

    public partial class Viewport : Node
    {
        public new class SignalName : Node.SignalName { }
        internal void Enter(SceneTree tree) { EnterTree(tree); ReadyPass(); }
        public Rect2 GetVisibleRect() => new(0, 0, (int)ProjectSettings.GetSetting("display/window/size/viewport_width", 1152), (int)ProjectSettings.GetSetting("display/window/size/viewport_height", 648));
        /// <summary>
        /// Always the origin in this stub, unlike Godot, which gives the mouse position in the
        /// viewport.
        /// </summary>
        public Vector2 GetMousePosition() => Vector2.Zero;
        /// <summary>
        /// Always null in this stub, unlike Godot, which gives the viewport's current Camera2D.
        /// </summary>
        public Camera2D GetCamera2D() => null;
        /// <summary>
        /// Does nothing in this stub. In Godot it marks the event handled so that it is passed to
        /// no further nodes.
        /// </summary>
        public void SetInputAsHandled() { }
    }

    public partial class Window : Viewport
    {
    }

    public partial class Timer : Node
    {
        public new class SignalName : Node.SignalName { public static readonly StringName Timeout = "timeout"; }
        public event Action Timeout { add => Connect(SignalName.Timeout, Callable.From(value)); remove => Disconnect(SignalName.Timeout, Callable.From(value)); }

        private bool _running;
        private double _left;
        public double WaitTime { get; set; } = 1.0;
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }
        public double TimeLeft => _running ? Math.Max(_left, 0) : 0;

        public void Start(double timeSec = -1)
        {
            if (timeSec > 0) WaitTime = timeSec;
            if (!IsInsideTree()) { GD.PushError("Unable to start the timer because it's not inside the scene tree. Either add it or set autostart to true."); return; }
            _left = WaitTime;
            _running = true;
        }

        public void Stop() { _running = false; _left = 0; }

        internal override void EngineReady() { if (Autostart) Start(); }

        internal override void EngineProcess(double delta)
        {
            if (!_running) return;
            _left -= delta;
            if (_left > 0) return;
            if (OneShot) Stop(); else _left += WaitTime;
            EmitSignal(SignalName.Timeout);
        }
    }
}
