// Stand-in de la librería SimpleJSON (no es SimpleJSON): escrito desde sus llamadas en src/, con el análisis
// del texto delegado a System.Text.Json. Un null de JSON o una clave que falta se leen como texto null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string texto)
        {
            // System.Text.Json throws a JsonException on any text that is not strict JSON, such as
            // unquoted keys; SimpleJSON's own parser accepts such looser text.
            using var doc = JsonDocument.Parse(texto);
            return Convertir(doc.RootElement);
        }

        private static JSONNode Convertir(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = Convertir(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var x in e.EnumerateArray()) a.Add(Convertir(x));
                    return a;
                case JsonValueKind.String: return new JSONValor(e.GetString(), true);
                case JsonValueKind.Number: return new JSONValor(e.GetRawText(), false);
                case JsonValueKind.True: return new JSONValor("true", false);
                case JsonValueKind.False: return new JSONValor("false", false);
                default: return JSONNull.Nulo;
            }
        }
    }

    public abstract class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public virtual JSONNode this[string clave] { get => JSONNull.Nulo; set { } }
        public virtual string Value => null;
        /// <summary>
        /// Here a number gives true only when it is non-zero, and any other text gives false;
        /// SimpleJSON gives true for any non-empty text other than true or false, "0" included.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out var b) ? b : (decimal.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d != 0);
        public int AsInt => decimal.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;
        public JSONArray AsArray => this as JSONArray;

        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => Enumerable.Empty<KeyValuePair<string, JSONNode>>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator string(JSONNode n) => n?.Value;
        public static implicit operator int(JSONNode n) => n.AsInt;
        public static implicit operator int?(JSONNode n) => n == null ? (int?)null : n.AsInt;
        public static implicit operator DateTime(JSONNode n) => DateTime.Parse(n.Value, CultureInfo.InvariantCulture);
        public static implicit operator DateTime?(JSONNode n) => n == null ? (DateTime?)null : DateTime.Parse(n.Value, CultureInfo.InvariantCulture);

        public static bool operator ==(JSONNode a, object b)
        {
            if (b is null) return a is null || a is JSONNull;
            // Any non-null operand is compared by reference, so node == "abc" is false even for a
            // node whose text is abc; SimpleJSON compares a string node's text with a string.
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        // Como SimpleJSON, deja el texto no ASCII tal cual.
        private static readonly JsonSerializerOptions Opciones = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public override string ToString() => JsonSerializer.Serialize(AObjeto(), Opciones);
        internal abstract object AObjeto();
    }

    public sealed class JSONNull : JSONNode
    {
        internal static readonly JSONNull Nulo = new JSONNull();
        internal override object AObjeto() => null;
    }

    public sealed class JSONValor : JSONNode
    {
        private readonly string valor;
        private readonly bool esTexto;
        internal JSONValor(string valor, bool esTexto) { this.valor = valor; this.esTexto = esTexto; }
        public override string Value => valor;
        internal override object AObjeto() => esTexto ? valor : JsonDocument.Parse(valor).RootElement.Clone();
    }

    public class JSONObject : JSONNode
    {
        private readonly Dictionary<string, JSONNode> nodos = new Dictionary<string, JSONNode>();

        public override JSONNode this[string clave]
        {
            get => nodos.TryGetValue(clave, out var n) ? n : JSONNull.Nulo;
            set => nodos[clave] = value;
        }

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => nodos.GetEnumerator();
        internal override object AObjeto() => nodos.ToDictionary(p => p.Key, p => p.Value.AObjeto());
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> nodos = new List<JSONNode>();
        public void Add(JSONNode n) => nodos.Add(n);
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => nodos.Select(n => new KeyValuePair<string, JSONNode>(string.Empty, n)).GetEnumerator();
        internal override object AObjeto() => nodos.Select(n => n.AObjeto()).ToList();
    }
}
