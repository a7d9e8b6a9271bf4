// The phone's stand-in: the web view's browser, and the stand-in of PayPal (a billing service, not rebuilt).
// A page whose script submits its form goes to the form's address; PayPal answers every payment as not made,
// sending the browser back to the form's cancel_return, unless a test has called PayPal.PagaProssimo().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ObneLin.Host
{
    public static class PayPal
    {
        static bool _paga;

        /// <summary>The next payment is made: only a test's own call makes one.</summary>
        public static void PagaProssimo() => _paga = true;

        /// <summary>The address PayPal sends the browser back to after the form's payment.</summary>
        internal static string Rispondi(Dictionary<string, string> campi)
        {
            bool pagato = _paga;
            _paga = false;
            Console.Out.WriteLine($"[paypal] {Campo(campi, "item_name")} € {Campo(campi, "amount")} to {Campo(campi, "business")}: {(pagato ? "paid" : "not paid")}");
            return Campo(campi, pagato ? "return" : "cancel_return");
        }

        static string Campo(Dictionary<string, string> campi, string nome) => campi.TryGetValue(nome, out var valore) ? valore : "";
    }

    static class WebBrowser
    {
        static readonly ConditionalWeakTable<WebView, object> _watched = new ConditionalWeakTable<WebView, object>();

        /// <summary>Follows what the web view is given to show, once per web view.</summary>
        public static void Watch(WebView web)
        {
            if (_watched.TryGetValue(web, out _))
                return;
            _watched.Add(web, null);
            HtmlWebViewSource hooked = null;
            void Hook()
            {
                if (web.Source is HtmlWebViewSource html && html != hooked)
                {
                    hooked = html;
                    html.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(HtmlWebViewSource.Html) && hooked == html) Load(web, html.Html); };
                }
            }
            web.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(WebView.Source)) Hook(); };
            Hook();
        }

        /// <summary>A page that submits its form as it loads goes to the form's address, as a browser would.</summary>
        static void Load(WebView web, string html)
        {
            var form = Regex.Match(html ?? "", "<form[^>]*action=\"([^\"]+)\"", RegexOptions.IgnoreCase);
            if (!form.Success || !html.Contains(".submit()"))
                return;
            var campi = Regex.Matches(html, "name=\"([^\"]+)\"\\s+value\\s*=\\s*\"([^\"]*)\"")
                .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Value.Trim());
            string address = form.Groups[1].Value;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigate(web, address) && new Uri(address).Host.EndsWith("paypal.com"))
                    Navigate(web, PayPal.Rispondi(campi));
            });
        }

        static bool Navigate(WebView web, string url)
        {
            Console.Out.WriteLine("[web] " + url);
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            ((IWebViewController)web).SendNavigating(args);
            return !args.Cancel;
        }
    }
}
