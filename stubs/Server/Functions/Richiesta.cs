// Stand-in for the backend's functions: the body of a call, a JSON object of strings.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace ObneLin.Server.Functions
{
    public class Richiesta
    {
        public Richiesta(string body)
        {
            Body = body ?? "";
            try { Campi = JsonConvert.DeserializeObject<Dictionary<string, string>>(Body); } catch (JsonException) { }
            Campi ??= new Dictionary<string, string>();
        }

        public string Body { get; }
        public Dictionary<string, string> Campi { get; }

        /// <summary>The field's text, null when absent.</summary>
        public string this[string nome] => Campi.TryGetValue(nome, out var v) ? v : null;

        public bool Ha(string nome) => Campi.ContainsKey(nome);

        /// <summary>The field as an integer, 0 when absent or not a number.</summary>
        public int Int(string nome) => int.TryParse(this[nome], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
    }
}
