// Stand-in for the backend's functions: every function by name, whatever the host.
using System;
using System.Collections.Generic;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    /// <summary>A function answers plain text (a string) or an object sent as JSON.</summary>
    public delegate object Funzione(State state, Richiesta richiesta);

    public static class Registry
    {
        public static readonly Dictionary<string, Funzione> Funzioni = new Dictionary<string, Funzione>(StringComparer.OrdinalIgnoreCase)
        {
            ["AddDeviceUser"] = Accounts.AddDeviceUser,
        };
    }
}
