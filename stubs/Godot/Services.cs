// Stands in for the Godot engine's services: GD (print, random, load), ResourceLoader, FileAccess/DirAccess
// on res:// and user://, ProjectSettings read from project.godot, Json, TranslationServer (CSV translations),
// AudioServer (bus layout), Engine singletons, OS, Time and Expression (arithmetic handed to NCalc).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Godot
{
    public static partial class GD
    {
        private static Random _rng = new();
        private static string Str(object o) => o switch
        {
            null => "<null>",
            bool b => b ? "true" : "false",
            float or double => Variant.Num(Convert.ToDouble(o, CultureInfo.InvariantCulture)),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => o.ToString(),
        };
        public static void Print(string what) => Console.Out.WriteLine(what);
        public static void Print(params object[] what) => Console.Out.WriteLine(string.Concat((what ?? new object[] { null }).Select(Str)));
        public static void PrintErr(string what) => Console.Error.WriteLine(what);
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat((what ?? new object[] { null }).Select(Str)));
        public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);

        public static float Randf() => (float)_rng.NextDouble();
        public static int RandRange(int from, int to) => from <= to ? (int)_rng.NextInt64(from, (long)to + 1) : (int)_rng.NextInt64(to, (long)from + 1);

        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
    }

    public static partial class ResourceLoader
    {
        public enum CacheMode { Ignore = 0, Reuse = 1, Replace = 2, IgnoreDeep = 3, ReplaceDeep = 4 }
        private static readonly Dictionary<string, Resource> Cache = new();
        internal static void ClearCache() => Cache.Clear();

        public static bool Exists(string path, string typeHint = "") => File.Exists(ProjectSettings.GlobalizePath(path));

        /// <summary>A resource of the kind its file is; scenes are not read, so a scene file gives null.</summary>
        public static Resource Load(string path, string typeHint = "", CacheMode cacheMode = CacheMode.Reuse)
        {
            if (cacheMode == CacheMode.Reuse && Cache.TryGetValue(path, out var cached)) return cached;
            var full = ProjectSettings.GlobalizePath(path);
            var ext = Path.GetExtension(full).ToLowerInvariant();
            // A scene file gives null with an error here, unlike Godot, which loads .tscn and .scn
            // files as PackedScene resources.
            if (!File.Exists(full) || ext is ".tscn" or ".scn")
            {
                GD.PushError(File.Exists(full) ? $"Scene files are not read by this engine: {path}" : $"Resource file not found: {path} (expected type: {typeHint})");
                return null;
            }
            // Audio files give streams built with nothing read from the file, whereas Godot loads
            // the file's audio into the stream.
            Resource r = ext switch
            {
                ".png" or ".jpg" or ".jpeg" or ".webp" or ".svg" or ".bmp" => new CompressedTexture2D(ImageSize(full)),
                ".mp3" => new AudioStreamMP3(),
                ".ogg" => new AudioStreamOggVorbis(),
                ".wav" => new AudioStreamWav(),
                ".gdshader" => new Shader { Code = File.ReadAllText(full) },
                ".json" => new Json { Data = Json.ParseString(File.ReadAllText(full)) },
                ".tres" or ".res" => TextResource(full),
                _ => new Resource(),
            };
            r.ResourcePath = path;
            if (cacheMode != CacheMode.Ignore) Cache[path] = r;
            return r;
        }

        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class =>
            (T)(object)Load(path, typeHint ?? typeof(T).Name, cacheMode);

        private static Resource TextResource(string full)
        {
            var m = Regex.Match(File.ReadLines(full).FirstOrDefault() ?? "", "type=\"(\\w+)\"");
            var t = m.Success ? typeof(Resource).Assembly.GetType("Godot." + m.Groups[1].Value) : null;
            // Only the type named on the file's first line is used; the property values listed in
            // the .tres or .res file are never read, so the resource keeps its defaults, whereas
            // Godot fills them in from the file.
            return t != null && typeof(Resource).IsAssignableFrom(t) && !t.IsAbstract ? (Resource)Activator.CreateInstance(t, true) : new Resource();
        }

        private static Vector2 ImageSize(string full)
        {
            using var f = File.OpenRead(full);
            var b = new byte[24];
            if (f.Read(b, 0, 24) == 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Vector2(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
            // Only PNG headers are read, so JPEG, WebP, SVG and BMP textures get a zero size,
            // where Godot reports the loaded image's width and height.
            return Vector2.Zero;
        }
    }

    public partial class FileAccess : RefCounted
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }
        private FileStream _fs;
        private bool _eof;

        public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

        public static FileAccess Open(string path, ModeFlags flags)
        {
            var full = ProjectSettings.GlobalizePath(path);
            try
            {
                var fs = flags switch
                {
                    ModeFlags.Read => new FileStream(full, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite),
                    ModeFlags.ReadWrite => new FileStream(full, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite),
                    _ => new FileStream(full, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite),
                };
                return new FileAccess { _fs = fs };
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            return null;
        }

        public bool EofReached() => _eof;

        /// <summary>Reads up to the next line feed, leaving out every carriage return; reading at the end sets EofReached.</summary>
        public string GetLine()
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = _fs.ReadByte();
                if (b < 0) { _eof = true; break; }
                if (b == '\n') break;
                if (b != '\r') bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public string GetAsText(bool skipCr = false)
        {
            long pos = _fs.Position;
            _fs.Position = 0;
            var buf = new byte[_fs.Length];
            _fs.ReadExactly(buf);
            _fs.Position = pos;
            var text = Encoding.UTF8.GetString(buf);
            return skipCr ? text.Replace("\r", "") : text;
        }

        public bool StoreString(string @string)
        {
            var b = Encoding.UTF8.GetBytes(@string ?? "");
            _fs.Write(b, 0, b.Length);
            // Always returns true: a failed write shows up as an exception from FileStream, not as
            // the false that Godot's StoreString gives.
            return true;
        }
        public void Close() { _fs?.Dispose(); _fs = null; }
        protected override void Dispose(bool disposing) => Close();
    }

    public partial class DirAccess : RefCounted
    {
        public static Error RemoveAbsolute(string path)
        {
            var full = ProjectSettings.GlobalizePath(path);
            try
            {
                if (File.Exists(full)) File.Delete(full);
                else if (Directory.Exists(full)) Directory.Delete(full);
                else return Error.Failed;
                return Error.Ok;
            }
            catch (IOException) { return Error.Failed; }
        }
    }

    public static partial class ProjectSettings
    {
        private static readonly Dictionary<string, Variant> Settings = new();
        internal static readonly Dictionary<string, string> Raw = new();

        /// <summary>Reads the engine's project file: [section] headers, key=value lines, values spanning lines while brackets are open.</summary>
        internal static void Load(string file)
        {
            Settings.Clear();
            Raw.Clear();
            if (!File.Exists(file)) { GD.PushError($"Project file not found: {file}"); return; }
            string section = "";
            var lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith(';')) continue;
                if (line.StartsWith('[')) { section = line.Trim('[', ']'); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line[..eq].Trim(), value = line[(eq + 1)..].Trim();
                while (Depth(value) > 0 && i + 1 < lines.Length) value += "\n" + lines[++i];
                string name = section.Length == 0 ? key : section + "/" + key;
                Raw[name] = value;
                Settings[name] = ParseValue(value);
            }
        }

        private static int Depth(string s)
        {
            int depth = 0; bool str = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (str) { if (c == '\\') i++; else if (c == '"') str = false; }
                else if (c == '"') str = true;
                else if (c is '{' or '[' or '(') depth++;
                else if (c is '}' or ']' or ')') depth--;
            }
            return depth;
        }

        internal static Variant ParseValue(string v)
        {
            if (v.StartsWith("&\"")) v = v[1..];
            if (v.Length >= 2 && v[0] == '"' && v[^1] == '"') return Unquote(v);
            if (v == "true" || v == "false") return v == "true";
            if (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            if (v.StartsWith("PackedStringArray(")) return Regex.Matches(v, "\"((?:[^\"\\\\]|\\\\.)*)\"").Select(m => Unquote("\"" + m.Groups[1].Value + "\"")).ToArray();
            var vec = Regex.Match(v, @"^Vector2i?\(\s*([-\d.e]+)\s*,\s*([-\d.e]+)\s*\)$");
            if (vec.Success)
            {
                float x = float.Parse(vec.Groups[1].Value, CultureInfo.InvariantCulture), y = float.Parse(vec.Groups[2].Value, CultureInfo.InvariantCulture);
                return v.StartsWith("Vector2i") ? new Vector2I((int)x, (int)y) : new Vector2(x, y);
            }
            // Any other value form, such as Color(...), arrays or dictionaries, comes back as its
            // raw text, whereas Godot's project settings give typed values; a &"..." StringName
            // comes back as a plain string.
            return v;
        }

        internal static string Unquote(string q) => Regex.Unescape(q[1..^1]);

        public static string GlobalizePath(string path)
        {
            if (path == null) return null;
            if (path.StartsWith("res://")) return Path.Combine(EngineHost.ResDir, path[6..]);
            if (path.StartsWith("user://")) return Path.Combine(EngineHost.UserDir, path[7..]);
            return path;
        }

        public static Variant GetSetting(string name, Variant defaultValue = default) => Settings.TryGetValue(name, out var v) ? v : defaultValue;
        public static void SetSetting(string name, Variant value)
        {
            if (value.VariantType == Variant.Type.Nil) Settings.Remove(name); else Settings[name] = value;
        }
    }

    public partial class Json : Resource
    {
        public Variant Data { get; set; }
        private string _error = "";
        private int _errorLine;

        /// <summary>
        /// keepText is ignored, so no source text is kept for GetParsedText, which in Godot returns
        /// the parsed text when keepText was true.
        /// </summary>
        public Error Parse(string jsonText, bool keepText = false)
        {
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(jsonText ?? "");
                Data = FromElement(doc.RootElement);
                _error = "";
                _errorLine = 0;
                return Error.Ok;
            }
            catch (System.Text.Json.JsonException e)
            {
                _error = e.Message;
                _errorLine = (int)(e.LineNumber ?? 0) + 1;
                return Error.ParseError;
            }
        }


        public static Variant ParseString(string jsonString)
        {
            var json = new Json();
            if (json.Parse(jsonString) == Error.Ok) return json.Data;
            GD.PushError($"Parse JSON failed. Error at line {json._errorLine}: {json._error}");
            return default;
        }

        /// <summary>Every number comes back as a float, as the engine's JSON gives it.</summary>
        private static Variant FromElement(System.Text.Json.JsonElement e)
        {
            switch (e.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    var d = new Collections.Dictionary();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = FromElement(p.Value);
                    return d;
                case System.Text.Json.JsonValueKind.Array: return new Collections.Array(e.EnumerateArray().Select(FromElement));
                case System.Text.Json.JsonValueKind.String: return e.GetString();
                case System.Text.Json.JsonValueKind.Number: return e.GetDouble();
                case System.Text.Json.JsonValueKind.True: return true;
                case System.Text.Json.JsonValueKind.False: return false;
                default: return default;
            }
        }

        public static string Stringify(Variant data, string indent = "", bool sortKeys = true, bool fullPrecision = false)
        {
            var sb = new StringBuilder();
            Write(sb, data, indent, sortKeys, fullPrecision, "");
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, Variant v, string indent, bool sort, bool full, string cur)
        {
            string nl = indent.Length > 0 ? "\n" : "", inner = cur + indent, colon = indent.Length > 0 ? ": " : ":";
            switch (v.VariantType)
            {
                case Variant.Type.Nil: sb.Append("null"); return;
                case Variant.Type.Bool: sb.Append((bool)v ? "true" : "false"); return;
                case Variant.Type.Int: sb.Append((long)v); return;
                case Variant.Type.Float:
                    double d = (double)v;
                    sb.Append(full ? d.ToString("R", CultureInfo.InvariantCulture) : Variant.Num(d));
                    return;
                case Variant.Type.Dictionary:
                    var dict = (Collections.Dictionary)v;
                    var keys = dict.Keys.ToList();
                    if (sort) keys = keys.OrderBy(k => k.ToString(), StringComparer.Ordinal).ToList();
                    sb.Append('{').Append(nl);
                    for (int i = 0; i < keys.Count; i++)
                    {
                        sb.Append(inner);
                        Quote(sb, keys[i].ToString());
                        sb.Append(colon);
                        Write(sb, dict[keys[i]], indent, sort, full, inner);
                        sb.Append(i < keys.Count - 1 ? "," : "").Append(nl);
                    }
                    sb.Append(cur).Append('}');
                    return;
                case Variant.Type.Array:
                case >= Variant.Type.PackedByteArray and <= Variant.Type.PackedVector4Array:
                    var items = ((Collections.Array)v).ToList();
                    sb.Append('[').Append(nl);
                    for (int i = 0; i < items.Count; i++)
                    {
                        sb.Append(inner);
                        Write(sb, items[i], indent, sort, full, inner);
                        sb.Append(i < items.Count - 1 ? "," : "").Append(nl);
                    }
                    sb.Append(cur).Append(']');
                    return;
                default: Quote(sb, v.ToString()); return;
            }
        }

        private static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
                sb.Append(c switch { '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t", '\b' => "\\b", '\f' => "\\f", < ' ' => $"\\u{(int)c:x4}", _ => c.ToString() });
            sb.Append('"');
        }
    }

    public static partial class TranslationServer
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Tables = new();
        private static string _locale = "en";

        /// <summary>Reads the CSV translations project.godot lists (a "x.LOCALE.translation" entry stands for column LOCALE of x.csv).</summary>
        internal static void Load()
        {
            Tables.Clear();
            _locale = OS.GetLocale();
            foreach (var entry in ProjectSettings.GetSetting("internationalization/locale/translations").AsStringArray())
            {
                var m = Regex.Match(entry, @"^(.*)\.([A-Za-z_]+)\.translation$");
                string csv = m.Success ? m.Groups[1].Value + ".csv" : entry, only = m.Success ? m.Groups[2].Value : null;
                var full = ProjectSettings.GlobalizePath(csv);
                if (!File.Exists(full)) { GD.PushError($"Translation file not found: {entry}"); continue; }
                var rows = Csv(File.ReadAllText(full));
                if (rows.Count == 0) continue;
                var header = rows[0];
                for (int col = 1; col < header.Count; col++)
                {
                    var loc = header[col].Trim();
                    if (loc.Length == 0 || loc.StartsWith('_') || (only != null && loc != only)) continue;
                    var table = Tables.TryGetValue(loc, out var t) ? t : Tables[loc] = new();
                    foreach (var row in rows.Skip(1))
                        if (row.Count > col && row[0].Length > 0) table[row[0]] = row[col].Replace("\\n", "\n");
                }
            }
        }

        private static List<List<string>> Csv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n')
                {
                    row.Add(field.ToString()); field.Clear();
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r') field.Append(c);
            }
            row.Add(field.ToString());
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
            return rows;
        }

        public static void SetLocale(string locale) => _locale = locale;
        public static string GetLocale() => _locale;

        /// <summary>The message in the current locale, else in its language, else in the fallback locale, else the message itself.</summary>
        public static StringName Translate(StringName message, StringName context = null)
        {
            // context is never used, so lookups go by message text alone, whereas Godot keeps
            // separate translations for each context.
            string fallback = (string)ProjectSettings.GetSetting("internationalization/locale/fallback", "en");
            foreach (var loc in new[] { _locale, _locale.Split('_')[0], fallback, fallback.Split('_')[0] })
                if (Tables.TryGetValue(loc, out var t) && t.TryGetValue(message, out var s) && s.Length > 0) return s;
            return message;
        }
    }

    public static partial class AudioServer
    {
        private sealed class Bus { public string Name; public bool Mute; public float VolumeDb; }
        private static readonly List<Bus> Buses = new();

        /// <summary>Reads the bus names, mutes and volumes of the bus layout file; bus 0 is always Master.</summary>
        internal static void Load()
        {
            Buses.Clear();
            Buses.Add(new Bus { Name = "Master" });
            var full = ProjectSettings.GlobalizePath((string)ProjectSettings.GetSetting("audio/buses/default_bus_layout", "res://default_bus_layout.tres"));
            if (!File.Exists(full)) return;
            foreach (Match m in Regex.Matches(File.ReadAllText(full), @"^bus/(\d+)/(\w+)\s*=\s*(.+)$", RegexOptions.Multiline))
            {
                int i = int.Parse(m.Groups[1].Value);
                while (Buses.Count <= i) Buses.Add(new Bus { Name = "New Bus" });
                var value = ProjectSettings.ParseValue(m.Groups[3].Value.Trim());
                switch (m.Groups[2].Value)
                {
                    case "name": Buses[i].Name = (string)value; break;
                    case "mute": Buses[i].Mute = (bool)value; break;
                    case "volume_db": Buses[i].VolumeDb = (float)value; break;
                }
            }
        }

        private static Bus At(int busIdx)
        {
            if (busIdx >= 0 && busIdx < Buses.Count) return Buses[busIdx];
            GD.PushError($"Index p_bus = {busIdx} is out of bounds (buses.size() = {Buses.Count}).");
            return new Bus();
        }

        public static int GetBusIndex(StringName busName) => Buses.FindIndex(b => b.Name == busName);
        public static bool IsBusMute(int busIdx) => At(busIdx).Mute;
        public static void SetBusMute(int busIdx, bool enable) => At(busIdx).Mute = enable;
        public static void SetBusVolumeDb(int busIdx, float volumeDb) => At(busIdx).VolumeDb = volumeDb;
    }

    public static partial class Engine
    {
        private static readonly Dictionary<string, GodotObject> Singletons = new();
        internal static MainLoop MainLoop;
        internal static void Reset() => Singletons.Clear();

        public static MainLoop GetMainLoop() => MainLoop;
        public static void RegisterSingleton(StringName name, GodotObject instance)
        {
            if (Singletons.ContainsKey(name)) { GD.PushError($"Singleton already exists: '{name}'."); return; }
            Singletons[name] = instance;
        }
        public static bool HasSingleton(StringName name) => Singletons.ContainsKey(name);
        public static GodotObject GetSingleton(StringName name)
        {
            if (Singletons.TryGetValue(name, out var o)) return o;
            GD.PushError($"Failed to retrieve non-existent singleton '{name}'.");
            return null;
        }
    }

    public static partial class OS
    {
        /// <summary>
        /// Any system other than Windows, macOS and Android is reported as Linux, whereas Godot
        /// names iOS, the web platform and the BSDs separately.
        /// </summary>
        public static string GetName() => OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : OperatingSystem.IsAndroid() ? "Android" : "Linux";
        public static string GetVersion() => Environment.OSVersion.Version.ToString();
        public static string GetLocale() { var n = CultureInfo.CurrentCulture.Name.Replace('-', '_'); return n.Length == 0 ? "en" : n; }
    }

    public static partial class Time
    {
        private static DateTime Now(bool utc) => utc ? DateTime.UtcNow : DateTime.Now;
        public static string GetDateStringFromSystem(bool utc = false) => Now(utc).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        public static Collections.Dictionary GetTimeDictFromSystem(bool utc = false)
        {
            var n = Now(utc);
            return new Collections.Dictionary { { "hour", n.Hour }, { "minute", n.Minute }, { "second", n.Second } };
        }
        /// <summary>Reads "YYYY-MM-DD", "YYYY-MM-DDTHH:MM:SS" or "YYYY-MM-DD HH:MM:SS" as UTC; anything else gives 0.</summary>
        public static long GetUnixTimeFromDatetimeString(string datetime)
        {
            if (DateTime.TryParseExact(datetime, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d))
                return new DateTimeOffset(d, TimeSpan.Zero).ToUnixTimeSeconds();
            GD.PushError($"Invalid datetime string: '{datetime}'.");
            return 0;
        }
        public static double GetUnixTimeFromSystem() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
    }

    /// <summary>Arithmetic and logic formulas; the evaluation is NCalc's, with integer division kept integral as the engine does.</summary>
    public partial class Expression : RefCounted
    {
        private string _text;
        private string[] _inputs = System.Array.Empty<string>();
        private string _error = "";

        public Error Parse(string expression, string[] inputNames = null)
        {
            _inputs = inputNames ?? System.Array.Empty<string>();
            var e = new NCalc.Expression(expression ?? "");
            if (string.IsNullOrWhiteSpace(expression) || e.HasErrors())
            {
                _text = null;
                _error = e.Error?.Message ?? "Expected expression.";
                return Error.InvalidParameter;
            }
            _text = expression;
            _error = "";
            return Error.Ok;
        }

        /// <summary>
        /// constCallsOnly is never read, unlike Godot, where it limits the expression to calling
        /// constant methods.
        /// </summary>
        public Variant Execute(Collections.Array inputs = null, GodotObject baseInstance = null, bool showError = true, bool constCallsOnly = false)
        {
            if (_text == null) { _error = "Expression was not parsed."; if (showError) GD.PushError(_error); return default; }
            var values = inputs?.ToList() ?? new List<Variant>();
            if (values.Count != _inputs.Length) { _error = $"Invalid input count: expected {_inputs.Length}, got {values.Count}."; if (showError) GD.PushError(_error); return default; }
            var e = new NCalc.Expression(_text, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            for (int i = 0; i < _inputs.Length; i++) e.Parameters[_inputs[i]] = values[i].Obj;
            // Only properties of baseInstance are reachable, through Get; its methods can't be
            // called from the formula as they can be in Godot.
            e.EvaluateParameter += (name, args) =>
            {
                var v = baseInstance?.Get(name) ?? default;
                if (v.VariantType != Variant.Type.Nil) args.Result = v.Obj;
            };
            e.EvaluateBinary += args =>
            {
                if (args.BinaryExpression.Type != NCalc.BinaryExpressionType.Div) return;
                object l = args.LeftValue(), r = args.RightValue();
                if (l is long or int && r is long or int && Convert.ToInt64(r) != 0) args.Result = Convert.ToInt64(l) / Convert.ToInt64(r);
            };
            try
            {
                var result = e.Evaluate();
                _error = "";
                return Variant.FromObject(result is decimal m ? (double)m : result);
            }
            catch (Exception ex)
            {
                _error = ex.Message;
                if (showError) GD.PushError(_error);
                return default;
            }
        }

        public string GetErrorText() => _error;
    }
}
