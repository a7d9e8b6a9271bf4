// Stand-in for the backend's functions: the salon's contents (notice board, chat bot page).
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Contenuti
    {
        /// <summary>{id}: the salon's notice board (HTML), "" when it has none.</summary>
        public static object LeggiBarbiereBacheca(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.Bacheca ?? "";

        /// <summary>{id}: the page of the salon's chat bot (HTML), "" when it has none.</summary>
        public static object LeggiBarbiereChatBot(State s, Richiesta r) => s.Salone(r.Int("id"))?.Impostazioni.ChatBot ?? "";
    }
}
