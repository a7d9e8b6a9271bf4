// Stand-in for the backend's functions: getting in (registration, login, social sign-in, password recovery, the salon list).
using System;
using System.Linq;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Accesso
    {
        /// <summary>{email}: "OK" if an account has this e-mail, else "KO".</summary>
        public static object VerificaEmail(State s, Richiesta r) => AccountConEmail(s, r["email"]) != null ? "OK" : "KO";

        /// <summary>{prefissoncellulare, ncellulare, nomeapp, emailrisposta}: mails the password of the account of that
        /// number to its own e-mail → "OK"; an unknown number or another e-mail → "KO".</summary>
        public static object InviaPasswordCliente(State s, Richiesta r)
        {
            var account = AccountConCellulare(s, r["prefissoncellulare"], r["ncellulare"]);
            if (account == null || !string.Equals(account.Email, r["emailrisposta"]?.Trim(), StringComparison.OrdinalIgnoreCase))
                return "KO";
            s.Posta.Add(new Mail { DataOra = DateTime.Now, A = account.Email, Oggetto = "Recupero password " + r["nomeapp"], Testo = "La tua password è " + account.Password });
            return "OK";
        }

        /// <summary>{cognome, nome, prefissoncellulare, ncellulare, marketing, id_barbiere}: a new number gets an account
        /// and a customer of the salon → their ids; a number already registered → "GiaRegistrato". Either way the
        /// password goes by SMS. No surname or a number that is not 9+ digits → "KO".</summary>
        public static object RegistraCliente(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere"));
            string prefisso = r["prefissoncellulare"], ncellulare = r["ncellulare"] ?? "";
            if (salone == null || string.IsNullOrWhiteSpace(r["cognome"]) || ncellulare.Length < 9 || !ncellulare.All(char.IsDigit))
                return "KO";
            var account = AccountConCellulare(s, prefisso, ncellulare);
            bool nuovo = account == null;
            if (nuovo)
            {
                account = NuovoAccount(s, (r["nome"] + " " + r["cognome"]).Trim(), null, r["marketing"]);
                account.Prefisso = prefisso;
                account.NCellulare = ncellulare;
            }
            s.Posta.Add(new Mail { DataOra = DateTime.Now, A = prefisso + ncellulare, Oggetto = "SMS", Testo = "La tua password è " + account.Password });
            return nuovo ? Identita(s, salone, account, r["nome"], r["cognome"]) : "GiaRegistrato";
        }

        /// <summary>{prefissoncellulare, ncellulare, password, id_barbiere}: the account of that number, with that
        /// password → its ids in the salon (its customer there is made at its first login); else "KO".</summary>
        public static object EntraCliente(State s, Richiesta r)
        {
            var account = AccountConCellulare(s, r["prefissoncellulare"], r["ncellulare"]);
            var salone = s.Salone(r.Int("id_barbiere"));
            if (account == null || salone == null || account.Password != r["password"])
                return "KO";
            return Identita(s, salone, account, null, null);
        }

        /// <summary>{provider, email, nome, marketing, id_barbiere}: the account of the e-mail the provider vouches
        /// for, made with its name when new → its ids in the salon; no valid e-mail → "KO".</summary>
        public static object EntraClienteConProvider(State s, Richiesta r)
        {
            var salone = s.Salone(r.Int("id_barbiere"));
            string email = r["email"]?.Trim() ?? "";
            if (salone == null || email.IndexOf('@') < 1)
                return "KO";
            var account = AccountConEmail(s, email) ?? NuovoAccount(s, r["nome"]?.Trim(), email, r["marketing"]);
            return Identita(s, salone, account, null, null);
        }

        /// <summary>{id_clienteneutro, id_barbiere}: the salons an app shows (the one it is tied to, else every listed
        /// one), each with the account's customer there, if any.</summary>
        public static object ElencoBarbieri(State s, Richiesta r)
        {
            int idBarbiere = r.Int("id_barbiere"), idNeutro = r.Int("id_clienteneutro");
            return s.Saloni.Where(b => idBarbiere > 0 ? b.ID == idBarbiere : !b.Impostazioni.NONVisualizzareInElenco).Select(b =>
            {
                var cliente = s.Clienti.FirstOrDefault(c => idNeutro > 0 && c.ID_Barbiere == b.ID && c.ID_ClienteNeutro == idNeutro);
                return new
                {
                    b.ID, b.Impostazioni.Descrizione, Indirizzo = Indirizzo(b), b.GUID,
                    Registrato = cliente != null, ID_Cliente = cliente?.ID ?? 0, Listino = b.Impostazioni.VisualizzaListino
                };
            }).ToList();
        }

        /// <summary>The salon's address as the app shows it and puts in calendar events: street and town.</summary>
        static string Indirizzo(Salone salone) => salone.Impostazioni.Indirizzo + " " + salone.Impostazioni.Comune;

        static ClienteNeutro AccountConCellulare(State s, string prefisso, string ncellulare) =>
            s.ClientiNeutri.FirstOrDefault(c => !string.IsNullOrEmpty(ncellulare) && c.NCellulare == ncellulare && c.Prefisso == prefisso);

        static ClienteNeutro AccountConEmail(State s, string email) =>
            s.ClientiNeutri.FirstOrDefault(c => !string.IsNullOrWhiteSpace(email) && string.Equals(c.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        static ClienteNeutro NuovoAccount(State s, string nome, string email, string marketing)
        {
            var account = new ClienteNeutro
            {
                ID = State.NuovoId(s.ClientiNeutri, c => c.ID), GUID = Guid.NewGuid().ToString(), Nome = nome, Email = email,
                Password = Guid.NewGuid().ToString("N").Substring(0, 8), Marketing = bool.TryParse(marketing, out var si) && si
            };
            s.ClientiNeutri.Add(account);
            return account;
        }

        /// <summary>The ids the app saves: the account's customer of the salon (made now if it has none; name and
        /// surname from the account's name when not given) with the salon's and the account's.</summary>
        static object Identita(State s, Salone salone, ClienteNeutro account, string nome, string cognome)
        {
            var cliente = s.Clienti.FirstOrDefault(c => c.ID_Barbiere == salone.ID && c.ID_ClienteNeutro == account.ID);
            if (cliente == null)
            {
                var parti = (account.Nome ?? "").Split(' ', 2);
                cliente = new Cliente
                {
                    ID = State.NuovoId(s.Clienti, c => c.ID), ID_Barbiere = salone.ID, ID_ClienteNeutro = account.ID, GUID = Guid.NewGuid().ToString(),
                    Descrizione = account.Nome, Nome = nome ?? parti[0], Cognome = cognome ?? (parti.Length > 1 ? parti[1] : ""),
                    NCellulare = account.NCellulare == "" ? "" : account.Prefisso + account.NCellulare, Email = account.Email
                };
                s.Clienti.Add(cliente);
            }
            return new
            {
                ID_Cliente = cliente.ID, ID_ClienteNeutro = account.ID, ID_Barbiere = salone.ID, GUID_Barbiere = salone.GUID,
                GUID_ClienteNeutro = account.GUID, TipoProfessionista = salone.Impostazioni.Tipo, cliente.NCellulare, NomeBarbiere = salone.Impostazioni.Descrizione,
                BarbiereIndirizzo = Indirizzo(salone)
            };
        }
    }
}
