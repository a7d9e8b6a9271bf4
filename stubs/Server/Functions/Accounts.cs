// Stand-in for the backend's functions: accounts and customers.
using ObneLin.Server.Data;

namespace ObneLin.Server.Functions
{
    public static class Accounts
    {
        /// <summary>{id, device}: keeps the push token of a known account → "OK", else "KO".</summary>
        public static object AddDeviceUser(State s, Richiesta r)
        {
            var account = s.ClienteNeutro(r.Int("id"));
            var token = r["device"];
            if (account == null || string.IsNullOrEmpty(token))
                return "KO";
            if (!account.DeviceTokens.Contains(token))
                account.DeviceTokens.Add(token);
            return "OK";
        }
    }
}
