// Stand-in for Microsoft.Owin (Katana): header, query and form collections and PathString.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Owin
{
    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        string this[string key] { get; }
        string Get(string key);
        IList<string> GetValues(string key);
    }

    public class ReadableStringCollection : IReadableStringCollection
    {
        private readonly IDictionary<string, string[]> _store;

        public ReadableStringCollection(IDictionary<string, string[]> store) { _store = store; }

        public string this[string key] => Get(key);
        public string Get(string key) => _store.TryGetValue(key, out var v) && v != null ? string.Join(",", v) : null;
        public IList<string> GetValues(string key) => _store.TryGetValue(key, out var v) ? v : null;
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _store.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IFormCollection : IReadableStringCollection { }

    public class FormCollection : ReadableStringCollection, IFormCollection
    {
        public FormCollection(IDictionary<string, string[]> store) : base(store) { }

        /// <summary>Parses an application/x-www-form-urlencoded text (also a query string).</summary>
        public static IDictionary<string, string[]> Parse(string text)
        {
            var values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? "").TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                if (!values.TryGetValue(name, out var list)) values[name] = list = new List<string>();
                list.Add(value);
            }
            return values.ToDictionary(p => p.Key, p => p.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
        }

        private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    public interface IHeaderDictionary : IReadableStringCollection, IDictionary<string, string[]>
    {
        new string this[string key] { get; set; }
        void Append(string key, string value);
        void Set(string key, string value);
    }

    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly IDictionary<string, string[]> _store;

        public HeaderDictionary(IDictionary<string, string[]> store) { _store = store; }

        public string this[string key] { get => Get(key); set => Set(key, value); }
        string[] IDictionary<string, string[]>.this[string key] { get => _store[key]; set => _store[key] = value; }
        string IReadableStringCollection.this[string key] => Get(key);
        public string Get(string key) => _store.TryGetValue(key, out var v) && v != null ? string.Join(",", v) : null;
        public IList<string> GetValues(string key) => _store.TryGetValue(key, out var v) ? v : null;
        public void Append(string key, string value) => _store[key] = (_store.TryGetValue(key, out var v) && v != null ? v : new string[0]).Concat(new[] { value }).ToArray();
        public void Set(string key, string value) { if (value == null) _store.Remove(key); else _store[key] = new[] { value }; }

        public ICollection<string> Keys => _store.Keys;
        public ICollection<string[]> Values => _store.Values;
        public int Count => _store.Count;
        public bool IsReadOnly => false;
        public void Add(string key, string[] value) => _store.Add(key, value);
        public void Add(KeyValuePair<string, string[]> item) => _store.Add(item);
        public bool ContainsKey(string key) => _store.ContainsKey(key);
        public bool Contains(KeyValuePair<string, string[]> item) => _store.Contains(item);
        public bool Remove(string key) => _store.Remove(key);
        public bool Remove(KeyValuePair<string, string[]> item) => _store.Remove(item);
        public bool TryGetValue(string key, out string[] value) => _store.TryGetValue(key, out value);
        public void Clear() => _store.Clear();
        public void CopyTo(KeyValuePair<string, string[]>[] array, int index) => _store.CopyTo(array, index);
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _store.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct PathString
    {
        /// <summary>
        /// Katana's PathString throws ArgumentException when a non-empty value does not start with
        /// '/', and keeps null as null; this stub accepts any text and turns null into an empty
        /// string.
        /// </summary>
        public PathString(string value) { Value = value ?? ""; }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);
        public bool Equals(PathString other) => string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PathString p && Equals(p);
        public override int GetHashCode() => (Value ?? "").ToUpperInvariant().GetHashCode();
        /// <summary>
        /// Katana returns the escaped URI form here, but this stub returns the raw value.
        /// </summary>
        public override string ToString() => Value;
        public static bool operator ==(PathString a, PathString b) => a.Equals(b);
        public static bool operator !=(PathString a, PathString b) => !a.Equals(b);
    }
}
