// Stands in for the LaunchDarkly client SDK. There is no flag service here: the flags are served from a local JSON
// file (an object of flag key to value), named by LAUNCHDARKLY_FLAG_FILE, else flags.json beside the program. The
// SDK key and the user are not used to choose flags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LaunchDarkly.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LaunchDarkly.Client
{
    public enum LdValueType
    {
        Null,
        Bool,
        Number,
        String,
        Array,
        Object
    }

    /// <summary>
    /// A flag value; ToString gives its JSON text.
    /// </summary>
    public class LdValue
    {
        private readonly JToken token;

        internal LdValue(JToken token)
        {
            this.token = token;
        }

        public LdValueType Type
        {
            get
            {
                switch (token.Type)
                {
                    case JTokenType.Boolean: return LdValueType.Bool;
                    case JTokenType.Integer:
                    case JTokenType.Float: return LdValueType.Number;
                    case JTokenType.String: return LdValueType.String;
                    case JTokenType.Array: return LdValueType.Array;
                    case JTokenType.Object: return LdValueType.Object;
                    default: return LdValueType.Null;
                }
            }
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }
    }

    public class User
    {
        public string Key { get; private set; }
        public IDictionary<string, string> Custom { get; } = new Dictionary<string, string>();

        public static UserBuilder Builder(string key)
        {
            return new UserBuilder(new User { Key = key });
        }

        public class UserBuilder
        {
            private readonly User user;

            internal UserBuilder(User user)
            {
                this.user = user;
            }

            public UserBuilder Custom(string name, string value)
            {
                user.Custom[name] = value;
                return this;
            }

            public User Build()
            {
                return user;
            }
        }
    }
}

namespace LaunchDarkly.Xamarin
{
    public class Configuration
    {
        public string MobileKey { get; private set; }
        public bool IsStreamingEnabled { get; private set; }

        public static ConfigurationBuilder Builder(string mobileKey)
        {
            return new ConfigurationBuilder(new Configuration { MobileKey = mobileKey, IsStreamingEnabled = true });
        }

        public class ConfigurationBuilder
        {
            private readonly Configuration configuration;

            internal ConfigurationBuilder(Configuration configuration)
            {
                this.configuration = configuration;
            }

            public ConfigurationBuilder IsStreamingEnabled(bool enabled)
            {
                configuration.IsStreamingEnabled = enabled;
                return this;
            }

            public Configuration Build()
            {
                return configuration;
            }
        }
    }

    public class LdClient : IDisposable
    {
        private IDictionary<string, LdValue> flags = new Dictionary<string, LdValue>();

        /// <summary>
        /// Init ignores the configuration (mobile key, streaming) and maxWaitTime, contacts no
        /// service and never waits. The LaunchDarkly SDK connects with the mobile key and blocks up
        /// to maxWaitTime for the first flags.
        /// </summary>
        public static LdClient Init(Configuration configuration, User user, TimeSpan maxWaitTime)
        {
            var client = new LdClient();
            client.Load();
            return client;
        }

        public Task<bool> IdentifyAsync(User user)
        {
            Load();
            return Task.FromResult(true);
        }

        public IDictionary<string, LdValue> AllFlags()
        {
            return flags;
        }

        /// <summary>
        /// Nothing is sent here, whereas the SDK's Flush delivers queued analytics events.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Dispose releases nothing, whereas the SDK's Dispose closes its connection and event
        /// processing.
        /// </summary>
        public void Dispose()
        {
        }

        private void Load()
        {
            string file = Environment.GetEnvironmentVariable("LAUNCHDARKLY_FLAG_FILE");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags.json");
            }
            var loaded = new Dictionary<string, LdValue>();
            if (File.Exists(file))
            {
                foreach (var flag in JObject.Parse(File.ReadAllText(file)))
                {
                    loaded[flag.Key] = new LdValue(flag.Value);
                }
            }
            flags = loaded;
        }
    }
}
