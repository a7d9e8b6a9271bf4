// Stand-in for the backend's functions: every function by name, whatever the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    /// <summary>A function answers plain text (a string) or an object sent as JSON.</summary>
    public delegate object Funzione(State state, Richiesta richiesta);

    /// <summary>Every public static method (State, Richiesta) → object of this namespace is the function of its name.</summary>
    public static class Registry
    {
        public static readonly Dictionary<string, Funzione> Funzioni = typeof(Registry).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(Registry).Namespace)
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(m => m.ReturnType == typeof(object) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(State), typeof(Richiesta) }))
            .ToDictionary(m => m.Name, m => (Funzione)m.CreateDelegate(typeof(Funzione)), StringComparer.OrdinalIgnoreCase);
    }
}
