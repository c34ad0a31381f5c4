// Stand-in for the deltaDNA analytics SDK for Unity (namespace DeltaDNA), written for this project;
// it is not deltaDNA's code. There is no network: the SDK starts at once, and each event recorded
// while it runs is kept in DDNA.RecordedEvents, so that it can be read back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DeltaDNA
{
    /// <summary>One shared instance of T, made on first use.</summary>
    public class Singleton<T> where T : class, new()
    {
        static T instance;
        public static T Instance { get { return instance ?? (instance = new T()); } }
    }

    public static class Logger
    {
        public enum Level { DEBUG = 0, INFO = 1, WARNING = 2, ERROR = 3 }
        public static Level LogLevel { get; set; } = Level.WARNING;
    }

    /// <summary>A set of named values; the base of events and products.</summary>
    public class Params
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            values[key] = value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            var copy = new Dictionary<string, object>();
            foreach (var kv in values) copy[kv.Key] = kv.Value is Params ? ((Params)kv.Value).AsDictionary() : kv.Value;
            return copy;
        }

        public override string ToString() { return Json(AsDictionary()); }

        internal static string Json(object v)
        {
            if (v == null) return "null";
            if (v is string) return Quote((string)v);
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is Enum) return Quote(v.ToString());
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            var d = v as IDictionary<string, object>;
            if (d != null)
            {
                var parts = new List<string>();
                foreach (var kv in d) parts.Add(Quote(kv.Key) + ":" + Json(kv.Value));
                return "{" + string.Join(",", parts) + "}";
            }
            var list = v as IEnumerable;
            if (list != null)
            {
                var parts = new List<string>();
                foreach (object o in list) parts.Add(Json(o is Params ? ((Params)o).AsDictionary() : o));
                return "[" + string.Join(",", parts) + "]";
            }
            return Quote(v.ToString());
        }

        static string Quote(string s)
        {
            var b = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') b.Append('\\').Append(c);
                else if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
                else b.Append(c);
            }
            return b.Append('"').ToString();
        }
    }

    public class GameEvent
    {
        public GameEvent(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An event needs a name", "name");
            Name = name;
            Parameters = new Params();
        }

        public string Name { get; private set; }
        public Params Parameters { get; private set; }

        public GameEvent AddParam(string key, object value)
        {
            Parameters.AddParam(key, value);
            return this;
        }

        public override string ToString()
        {
            return "{\"eventName\":" + Params.Json(Name) + ",\"eventParams\":" + Parameters + "}";
        }
    }

    /// <summary>What a transaction spends or receives: real currency, virtual currencies, items.</summary>
    public class Product : Params
    {
        readonly List<Params> virtualCurrencies = new List<Params>();

        public Product SetRealCurrency(string type, int amount)
        {
            AddParam("realCurrency", new Params().AddParam("realCurrencyType", type).AddParam("realCurrencyAmount", amount));
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            virtualCurrencies.Add(new Params().AddParam("virtualCurrency", new Params()
                .AddParam("virtualCurrencyName", name)
                .AddParam("virtualCurrencyType", type)
                .AddParam("virtualCurrencyAmount", amount)));
            AddParam("virtualCurrencies", virtualCurrencies);
            return this;
        }
    }

    public class DDNA
    {
        /// <summary>The events recorded while the SDK was started, oldest first.</summary>
        public readonly List<GameEvent> RecordedEvents = new List<GameEvent>();

        public bool Started { get; private set; }
        public string UserID { get; private set; }
        public string ClientVersion { get; set; }
        public string EnvironmentKey { get; private set; }
        public string CollectURL { get; private set; }
        public string EngageURL { get; private set; }

        public void SetLoggingLevel(Logger.Level level) { Logger.LogLevel = level; }

        /// <summary>Starts at once. With no user id, the last one is kept, or a new one is made.</summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            EnvironmentKey = envKey;
            CollectURL = collectURL;
            EngageURL = engageURL;
            if (!string.IsNullOrEmpty(userID)) UserID = userID;
            else if (string.IsNullOrEmpty(UserID)) UserID = Guid.NewGuid().ToString();
            Started = true;
        }

        public void StopSDK() { Started = false; }

        /// <summary>Keeps the event while started; before StartSDK an event is dropped.</summary>
        public void RecordEvent(GameEvent gameEvent)
        {
            if (gameEvent == null) throw new ArgumentNullException("gameEvent");
            if (!Started)
            {
                if (Logger.LogLevel <= Logger.Level.WARNING)
                    UnityEngine.Debug.LogWarning("[DDNA] Event " + gameEvent.Name + " dropped: the SDK is not started");
                return;
            }
            RecordedEvents.Add(gameEvent);
        }
    }
}
