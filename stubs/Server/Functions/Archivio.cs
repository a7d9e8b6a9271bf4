// Stand-in for the backend's functions: access to the blob store.
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Archivio
    {
        /// <summary>{tipo}: the URL of the salon's container with a SAS ("R" read only); the blob store ignores the signature.</summary>
        public static object ChiediSAS(State s, Richiesta r) =>
            "https://storage.example/barbershop?sv=2021-08-06&sr=c&sp=" + (r["tipo"] == "R" ? "r" : "rw") + "&sig=standin";
    }
}
