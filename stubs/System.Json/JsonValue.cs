// Stand-in of the System.Json library (parsing handed on to System.Text.Json).
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace System.Json
{
    public enum JsonType { String, Number, Object, Array, Boolean }

    public abstract class JsonValue : IEnumerable
    {
        static readonly JsonDocumentOptions ParseOptions = new JsonDocumentOptions { MaxDepth = 256 };
        static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, MaxDepth = 1024 };

        public abstract JsonType JsonType { get; }

        public virtual int Count => throw new InvalidOperationException($"A JSON {JsonType} has no Count.");
        public virtual bool ContainsKey(string key) => throw new InvalidOperationException($"A JSON {JsonType} has no keys.");

        public virtual JsonValue this[string key]
        {
            get => throw new InvalidOperationException($"A JSON {JsonType} cannot be indexed by key.");
            set => throw new InvalidOperationException($"A JSON {JsonType} cannot be indexed by key.");
        }

        public virtual JsonValue this[int index]
        {
            get => throw new InvalidOperationException($"A JSON {JsonType} cannot be indexed by position.");
            set => throw new InvalidOperationException($"A JSON {JsonType} cannot be indexed by position.");
        }

        IEnumerator IEnumerable.GetEnumerator() => throw new InvalidOperationException($"A JSON {JsonType} cannot be enumerated.");

        // ---- parsing (delegated to System.Text.Json) ----

        public static JsonValue Parse(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            using (var doc = JsonDocument.Parse(json, ParseOptions)) return FromElement(doc.RootElement);
        }

        public static JsonValue Load(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var doc = JsonDocument.Parse(stream, ParseOptions)) return FromElement(doc.RootElement);
        }

        public static JsonValue Load(TextReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            return Parse(reader.ReadToEnd());
        }

        static JsonValue FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (var p in e.EnumerateObject()) obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JsonArray();
                    foreach (var item in e.EnumerateArray()) arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String: return new JsonPrimitive(e.GetString());
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long l)) return new JsonPrimitive(l);
                    return new JsonPrimitive(e.GetDouble());
                case JsonValueKind.True: return new JsonPrimitive(true);
                case JsonValueKind.False: return new JsonPrimitive(false);
                default: return null; // JSON null
            }
        }

        // ---- writing ----

        internal abstract void WriteTo(Utf8JsonWriter writer);

        internal static void Write(Utf8JsonWriter writer, JsonValue value)
        {
            if (value == null) writer.WriteNullValue();
            else value.WriteTo(writer);
        }

        public override string ToString()
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, WriteOptions)) WriteTo(writer);
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        public virtual void Save(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var writer = new Utf8JsonWriter(stream, WriteOptions)) WriteTo(writer);
        }

        public virtual void Save(TextWriter textWriter)
        {
            if (textWriter == null) throw new ArgumentNullException(nameof(textWriter));
            textWriter.Write(ToString());
        }

        // ---- conversions to JsonValue ----

        public static implicit operator JsonValue(string value) => value == null ? null : new JsonPrimitive(value);
        public static implicit operator JsonValue(int value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(long value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(float value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(double value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(decimal value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(bool value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(DateTime value) => new JsonPrimitive(value);

        // ---- conversions from JsonValue (lenient) ----

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats =
        {
            "o", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd",
        };

        static object PrimitiveValue(JsonValue value, string target)
        {
            if (value == null) throw new InvalidCastException($"Cannot convert a JSON null to {target}.");
            if (value is JsonPrimitive p && p.Value != null) return p.Value;
            throw new InvalidCastException($"Cannot convert a JSON {value.JsonType} to {target}.");
        }

        static decimal ParseNumber(string s) => decimal.Parse(s.Trim(), NumberStyles.Float, Inv);

        static long ToInt64(object v, string target)
        {
            switch (v)
            {
                case string s: return long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) ? l : Convert.ToInt64(ParseNumber(s));
                case bool b: return b ? 1 : 0;
                case DateTime: throw new InvalidCastException($"Cannot convert a JSON date to {target}.");
                default: return Convert.ToInt64(v, Inv);
            }
        }

        /// <summary>
        /// Numbers, booleans and dates become text here, and objects and arrays become their JSON
        /// text, while System.Json casts to JsonPrimitive and its value to string, so each of those
        /// throws InvalidCastException there.
        /// </summary>
        public static implicit operator string(JsonValue value)
        {
            switch (value)
            {
                case null: return null;
                case JsonPrimitive p:
                    switch (p.Value)
                    {
                        case null: return null;
                        case string s: return s;
                        case bool b: return b ? "true" : "false";
                        case DateTime d: return d.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFK", Inv);
                        case IFormattable f: return f.ToString(null, Inv);
                        default: return p.Value.ToString();
                    }
                default: return value.ToString(); // object / array: its JSON text
            }
        }

        /// <summary>
        /// A null value throws InvalidCastException here, where System.Json throws
        /// ArgumentNullException. A string such as "12.5" is parsed as decimal and rounded to even
        /// (12, and "13.5" gives 14), where System.Json's Convert.ToInt32 throws FormatException.
        /// </summary>
        public static implicit operator int(JsonValue value) => checked((int)ToInt64(PrimitiveValue(value, "int"), "int"));
        /// <summary>
        /// The long, double, float, decimal and DateTime conversions are explicit in this stub,
        /// while System.Json declares them implicit, so code that relies on the implicit form does
        /// not compile against the stub.
        /// </summary>
        public static explicit operator long(JsonValue value) => ToInt64(PrimitiveValue(value, "long"), "long");

        public static explicit operator double(JsonValue value)
        {
            object v = PrimitiveValue(value, "double");
            switch (v)
            {
                case string s: return double.Parse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, Inv);
                case bool b: return b ? 1 : 0;
                case DateTime: throw new InvalidCastException("Cannot convert a JSON date to double.");
                default: return Convert.ToDouble(v, Inv);
            }
        }

        public static explicit operator float(JsonValue value) => (float)(double)value;

        public static explicit operator decimal(JsonValue value)
        {
            object v = PrimitiveValue(value, "decimal");
            switch (v)
            {
                case string s: return ParseNumber(s);
                case bool b: return b ? 1 : 0;
                case DateTime: throw new InvalidCastException("Cannot convert a JSON date to decimal.");
                default: return Convert.ToDecimal(v, Inv);
            }
        }

        public static implicit operator bool(JsonValue value)
        {
            object v = PrimitiveValue(value, "bool");
            switch (v)
            {
                case bool b: return b;
                case string s:
                    s = s.Trim();
                    // The string "1" counts as true here, while System.Json's Convert.ToBoolean
                    // throws FormatException for it.
                    return s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1";
                case DateTime: throw new InvalidCastException("Cannot convert a JSON date to bool.");
                default: return Convert.ToDouble(v, Inv) != 0;
            }
        }

        public static explicit operator DateTime(JsonValue value)
        {
            object v = PrimitiveValue(value, "DateTime");
            switch (v)
            {
                case DateTime d: return d;
                // This stub parses strings as dates, while System.Json unboxes the held value, so
                // a parsed date string throws InvalidCastException there.
                case string s:
                    s = s.Trim();
                    if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.RoundtripKind, out DateTime exact)) return exact;
                    return DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind);
                default: throw new InvalidCastException($"Cannot convert a JSON {value.JsonType} to DateTime.");
            }
        }
    }
}
