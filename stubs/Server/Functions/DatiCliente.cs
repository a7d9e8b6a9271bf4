// Stand-in for the backend's functions: the customer's data that booking asks for (phone, name, tax code, right to book).
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class DatiCliente
    {
        /// <summary>{id}: the account's mobile number with its prefix, "" when it has none.</summary>
        public static object VerificaNCellularePresente(State s, Richiesta r)
        {
            var account = s.ClienteNeutro(r.Int("id"));
            return string.IsNullOrEmpty(account?.NCellulare) ? "" : account.Prefisso + account.NCellulare;
        }

        /// <summary>{id, ncellulare | codicefiscale, noverificacellulare}: saves what is sent on the account and its
        /// customers of every salon → "OK", "KO" for an unknown account.</summary>
        public static object ModificaClienteNeutro(State s, Richiesta r)
        {
            var account = s.ClienteNeutro(r.Int("id"));
            if (account == null)
                return "KO";
            var clienti = s.Clienti.Where(c => c.ID_ClienteNeutro == account.ID).ToList();
            if (r.Ha("ncellulare"))
            {
                var numero = r["ncellulare"].Trim();
                account.NCellulare = numero.StartsWith(account.Prefisso) ? numero.Substring(account.Prefisso.Length) : numero;
                clienti.ForEach(c => c.NCellulare = numero);
            }
            if (r.Ha("codicefiscale"))
            {
                account.CodiceFiscale = r["codicefiscale"];
                clienti.ForEach(c => c.CodiceFiscale = r["codicefiscale"]);
            }
            return "OK";
        }

        /// <summary>{id, descrizione | password}: saves what is sent on the salon's customer → "OK", "KO" when unknown.</summary>
        public static object ModificaCliente(State s, Richiesta r)
        {
            var cliente = s.Cliente(r.Int("id"));
            if (cliente == null)
                return "KO";
            if (r.Ha("descrizione"))
                cliente.Descrizione = r["descrizione"];
            if (r.Ha("password") && s.ClienteNeutro(cliente.ID_ClienteNeutro) is ClienteNeutro account)
                account.Password = r["password"];
            return "OK";
        }

        /// <summary>{id}: the tax code of the account, "" when none.</summary>
        public static object LeggiCodiceFiscale(State s, Richiesta r) => s.ClienteNeutro(r.Int("id"))?.CodiceFiscale ?? "";

        /// <summary>{id_cliente}: "True" when the customer may book (known and not blocked by the salon).</summary>
        public static object PossoPrenotare(State s, Richiesta r) => s.Cliente(r.Int("id_cliente")) is Cliente c && !c.Bloccato ? "True" : "False";
    }
}
