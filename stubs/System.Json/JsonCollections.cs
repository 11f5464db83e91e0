// Stand-in of the System.Json library (parsing handed on to System.Text.Json).
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace System.Json
{
    public class JsonObject : JsonValue, IDictionary<string, JsonValue>
    {
        /// <summary>
        /// Keys keep their insertion order in this stub, while System.Json's JsonObject keeps them
        /// in a SortedDictionary, so enumeration and the written JSON list keys in ordinal sort
        /// order there.
        /// </summary>
        readonly OrderedDictionary<string, JsonValue> map = new OrderedDictionary<string, JsonValue>(StringComparer.Ordinal);

        public JsonObject() { }

        public JsonObject(params KeyValuePair<string, JsonValue>[] items) : this((IEnumerable<KeyValuePair<string, JsonValue>>)items) { }

        public JsonObject(IEnumerable<KeyValuePair<string, JsonValue>> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            foreach (var kv in items) Add(kv.Key, kv.Value);
        }

        public override JsonType JsonType => JsonType.Object;
        public override int Count => map.Count;

        /// <summary>Gets the value for <paramref name="key"/>, or null when the key is missing.</summary>
        public override JsonValue this[string key]
        {
            // A missing key gives null in this stub, while System.Json's JsonObject indexer throws
            // KeyNotFoundException.
            get => map.TryGetValue(key, out JsonValue v) ? v : null;
            set => map[key] = value;
        }

        public ICollection<string> Keys => map.Keys;
        public ICollection<JsonValue> Values => map.Values;

        public void Add(string key, JsonValue value) => map.Add(key, value);
        public void Add(KeyValuePair<string, JsonValue> pair) => map.Add(pair.Key, pair.Value);
        public void AddRange(IEnumerable<KeyValuePair<string, JsonValue>> items) { foreach (var kv in items) Add(kv.Key, kv.Value); }
        public void Clear() => map.Clear();
        public override bool ContainsKey(string key) => map.ContainsKey(key);
        public bool Remove(string key) => map.Remove(key);
        public bool TryGetValue(string key, out JsonValue value) => map.TryGetValue(key, out value);

        bool ICollection<KeyValuePair<string, JsonValue>>.IsReadOnly => false;
        bool ICollection<KeyValuePair<string, JsonValue>>.Contains(KeyValuePair<string, JsonValue> item) => ((ICollection<KeyValuePair<string, JsonValue>>)map).Contains(item);
        void ICollection<KeyValuePair<string, JsonValue>>.CopyTo(KeyValuePair<string, JsonValue>[] array, int index) => ((ICollection<KeyValuePair<string, JsonValue>>)map).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, JsonValue>>.Remove(KeyValuePair<string, JsonValue> item) => ((ICollection<KeyValuePair<string, JsonValue>>)map).Remove(item);

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => map.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var kv in map)
            {
                writer.WritePropertyName(kv.Key);
                Write(writer, kv.Value);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArray : JsonValue, IList<JsonValue>
    {
        readonly List<JsonValue> list = new List<JsonValue>();

        public JsonArray() { }
        public JsonArray(params JsonValue[] items) : this((IEnumerable<JsonValue>)items) { }

        public JsonArray(IEnumerable<JsonValue> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            list.AddRange(items);
        }

        public override JsonType JsonType => JsonType.Array;
        public override int Count => list.Count;

        public override JsonValue this[int index]
        {
            get => list[index];
            set => list[index] = value;
        }

        public bool IsReadOnly => false;
        public void Add(JsonValue item) => list.Add(item);
        public void AddRange(IEnumerable<JsonValue> items) => list.AddRange(items);
        public void AddRange(params JsonValue[] items) => list.AddRange(items);
        public void Clear() => list.Clear();
        public bool Contains(JsonValue item) => list.Contains(item);
        public void CopyTo(JsonValue[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);
        public int IndexOf(JsonValue item) => list.IndexOf(item);
        public void Insert(int index, JsonValue item) => list.Insert(index, item);
        public bool Remove(JsonValue item) => list.Remove(item);
        public void RemoveAt(int index) => list.RemoveAt(index);

        public IEnumerator<JsonValue> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (var item in list) Write(writer, item);
            writer.WriteEndArray();
        }
    }

    public class JsonPrimitive : JsonValue
    {
        /// <summary>
        /// This stub holds only these eight types, while System.Json's JsonPrimitive also takes
        /// byte, sbyte, char, short, ushort, uint, ulong, DateTimeOffset, Guid, TimeSpan and Uri.
        /// </summary>
        public JsonPrimitive(string value) { Value = value; }
        public JsonPrimitive(int value) { Value = value; }
        public JsonPrimitive(long value) { Value = value; }
        public JsonPrimitive(float value) { Value = value; }
        public JsonPrimitive(double value) { Value = value; }
        public JsonPrimitive(decimal value) { Value = value; }
        public JsonPrimitive(bool value) { Value = value; }
        public JsonPrimitive(DateTime value) { Value = value; }

        /// <summary>The held value: string, bool, DateTime or a number (int, long, float, double, decimal).</summary>
        public object Value { get; }

        public override JsonType JsonType => Value switch
        {
            string or DateTime or null => JsonType.String,
            bool => JsonType.Boolean,
            _ => JsonType.Number,
        };

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            switch (Value)
            {
                case null: writer.WriteNullValue(); break;
                case string s: writer.WriteStringValue(s); break;
                case bool b: writer.WriteBooleanValue(b); break;
                case DateTime d: writer.WriteStringValue(d); break;
                case int i: writer.WriteNumberValue(i); break;
                case long l: writer.WriteNumberValue(l); break;
                case decimal m: writer.WriteNumberValue(m); break;
                case float f when float.IsFinite(f): writer.WriteNumberValue(f); break;
                case double d when double.IsFinite(d): writer.WriteNumberValue(d); break;
                default: writer.WriteStringValue(((IFormattable)Value).ToString(null, Globalization.CultureInfo.InvariantCulture)); break; // NaN / Infinity
            }
        }
    }
}
