// Stand-in for the backend's functions: the body of a call, a JSON object of strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

        /// <summary>The positive numbers of a "12|7" list.</summary>
        public static List<int> Ids(string testo) => (testo ?? "").Split('|')
            .Select(x => int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0).Where(n => n > 0).ToList();

        /// <summary>The date (and time) sent as year, month, day (hours, minutes) fields; null when it is not one.</summary>
        public static DateTime? Data(string anno, string mese, string giorno, string ore = "0", string minuti = "0")
        {
            try
            {
                return new DateTime(int.Parse(anno, CultureInfo.InvariantCulture), int.Parse(mese, CultureInfo.InvariantCulture), int.Parse(giorno, CultureInfo.InvariantCulture),
                    int.Parse(ore ?? "0", CultureInfo.InvariantCulture), int.Parse(minuti ?? "0", CultureInfo.InvariantCulture), 0);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return null;
            }
        }
    }
}
