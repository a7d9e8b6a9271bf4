// Stand-in for the backend's functions: suggestions, problems and questions sent to the app's maker.
using System;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Suggerimenti
    {
        /// <summary>{suggerimento: "kind|text|version|platform", tipo (sender), nomeapp, id_cliente, id_clienteneutro, id_barbiere}:
        /// keeps the message → "OK"; "KO" when it carries no text.</summary>
        public static object InviaSuggerimento(State s, Richiesta r)
        {
            var parti = (r["suggerimento"] ?? "").Split('|');
            if (parti.Length < 2 || parti[1].Trim() == "")
                return "KO";
            s.Suggerimenti.Add(new Suggerimento
            {
                ID = State.NuovoId(s.Suggerimenti, x => x.ID),
                Tipo = r["tipo"],
                Testo = r["suggerimento"],
                NomeApp = r["nomeapp"],
                ID_Cliente = r.Int("id_cliente"),
                ID_ClienteNeutro = r.Int("id_clienteneutro"),
                ID_Barbiere = r.Int("id_barbiere"),
                DataOra = DateTime.Now
            });
            return "OK";
        }
    }
}
