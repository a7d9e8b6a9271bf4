// Stand-in for Xamarin.Essentials' WebAuthenticator: social sign-in (Facebook, Google, Apple) is not rebuilt. The phone
// asks its user for the account the provider's page would hand back ("e-mail Name Surname"), which comes back as the
// callback's properties "email" and "name"; no answer (or cancel) closes the page, as the real one does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }

    public static class WebAuthenticator
    {
        /// <summary>Set by the phone: shows the sign-in page of the URL and returns what its user gives, null if closed.</summary>
        public static Func<Uri, Task<string>> AskAccount { get; set; }

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            string account = AskAccount == null ? null : await AskAccount(url);
            if (string.IsNullOrWhiteSpace(account))
                throw new TaskCanceledException();
            var parts = account.Trim().Split(new[] { ' ' }, 2);
            var result = new WebAuthenticatorResult();
            result.Properties["email"] = parts[0];
            result.Properties["name"] = parts.Length > 1 ? parts[1] : "";
            return result;
        }
    }
}
