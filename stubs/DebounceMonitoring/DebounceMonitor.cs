// Stand-in for the DebounceMonitoring package: drops a second hit of the same call site on the same object within the interval.
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DebounceMonitoring
{
    public static class DebounceMonitor
    {
        static readonly ConditionalWeakTable<object, Dictionary<string, long>> lastHits = new ConditionalWeakTable<object, Dictionary<string, long>>();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        // True when the same object passed the same member and line less than intervalMs (default 500) ago;
        // otherwise the hit is recorded and the result is false.
        public static bool DebounceHere<T>(this T reference, int? intervalMs = null, [CallerMemberName] string memberName = "", [CallerLineNumber] int line = 0)
            where T : class
        {
            var now = clock.ElapsedMilliseconds;
            var site = memberName + ":" + line;
            var hits = lastHits.GetOrCreateValue(reference);
            lock (hits)
            {
                if (hits.TryGetValue(site, out var last) && now - last < (intervalMs ?? 500))
                    return true;
                hits[site] = now;
                return false;
            }
        }
    }
}
