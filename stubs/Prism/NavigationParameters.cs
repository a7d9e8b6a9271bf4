// Stand-in for Prism's navigation parameters: a list of name/value pairs that hands values over by reference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                    if (entry.Key == key)
                        return entry.Value;
                return null;
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Exists(e => e.Key == key);

        // A value of another type is converted (an int stored as long, a number stored as text).
        public T GetValue<T>(string key)
        {
            object value = this[key];
            if (value == null)
                return default;
            if (value is T typed)
                return typed;
            // Convert.ChangeType throws for an enum target, so text or a number stored under a key
            // read as an enum fails here, while Prism converts such values to the enum.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    public class NavigationParameters : Common.ParametersBase, INavigationParameters
    {
    }
}
