// Stand-in for Unity's runtime services: time, logging, math, randomness, paths and language,
// PlayerPrefs (a JSON file), Resources (files under <app dir>/Resources), JsonUtility (Unity's field
// rules on Newtonsoft.Json), AnimationCurve, yield instructions and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, where Unity writes to its own console and log; code that
        /// redirects Console.Out can read these lines.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public static class Mathf
    {
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// Both value and Range exclude the upper bound, since NextDouble never returns 1; Unity's
        /// Random.value and float Random.Range include it.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    /// <summary>
    /// Holds only a few of Unity's languages, so any other culture gives Unknown where Unity would
    /// name that language.
    /// </summary>
    public enum SystemLanguage { English, French, Italian, German, Spanish, Portuguese, Russian, Turkish, Korean, Unknown }

    public static class Application
    {
        public static string persistentDataPath { get { return Path.Combine(Engine.DataRoot, "persistent"); } }
        public static string temporaryCachePath { get { return Path.Combine(Engine.DataRoot, "cache"); } }

        /// <summary>
        /// Follows the process culture (LANG).
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && culture.Parent != CultureInfo.InvariantCulture && culture != CultureInfo.InvariantCulture)
                    culture = culture.Parent;
                SystemLanguage language;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                return prefs ?? (prefs = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>());
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Prefs.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) { Prefs[key] = value; }

        /// <summary>
        /// Changes reach the file only through Save; Unity also writes preferences to disk when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    /// <summary>
    /// Blank placeholder art: only its name, the path it was loaded from.
    /// </summary>
    public class Sprite : Object
    {
    }

    public static class Resources
    {
        /// <summary>
        /// Only TextAsset and Sprite load, and any other type gives null, while Unity loads every
        /// asset type stored under a Resources folder.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            if (typeof(T) == typeof(TextAsset)) return new TextAsset { name = path, bytes = File.ReadAllBytes(file) } as T;
            if (typeof(T) == typeof(Sprite)) return new Sprite { name = path } as T;
            return null;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityFields() };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

        /// <summary>
        /// Null or empty text gives null, as in Unity; bad text throws ArgumentException.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Fields only, as Unity stores them: no properties, and none of the types Unity cannot
        /// serialize (TimeSpan, DateTime, Dictionary).
        /// </summary>
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                return Engine.SerializedFields(type).Where(f => f.FieldType != typeof(TimeSpan) && f.FieldType != typeof(DateTime)
                    && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>))).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        float[] times = new float[0];
        float[] values = new float[0];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };
        }

        /// <summary>
        /// Linear between the keys, held flat before the first and after the last.
        /// </summary>
        public float Evaluate(float time)
        {
            if (times.Length == 0) return 0f;
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
                if (time <= times[i])
                    return values[i - 1] + (values[i] - values[i - 1]) * (time - times[i - 1]) / (times[i] - times[i - 1]);
            return values[values.Length - 1];
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>
    /// The header text is dropped; Unity keeps it in the attribute's header field.
    /// </summary>
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();
        /// <summary>
        /// Listeners are System.Action delegates, where Unity takes UnityAction.
        /// </summary>
        public void AddListener(Action call) { calls.Add(call); }
        public void RemoveListener(Action call) { calls.Remove(call); }
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> calls = new List<Action<T0>>();
        public void AddListener(Action<T0> call) { calls.Add(call); }
        public void RemoveListener(Action<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }

    public class UnityEvent<T0, T1>
    {
        readonly List<Action<T0, T1>> calls = new List<Action<T0, T1>>();
        public void AddListener(Action<T0, T1> call) { calls.Add(call); }
        public void RemoveListener(Action<T0, T1> call) { calls.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var call in calls.ToArray()) call(arg0, arg1); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDestroy() { }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
