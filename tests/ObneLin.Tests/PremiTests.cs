using System;
using System.Collections.Generic;
using System.Linq;
using ObneLin.Host;
using ObneLin.Server.Data;
using Xamarin.Forms;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Loyalty points and prizes (Premi: SituazionePremi, ElencoPremi, MieiPremi), from the home page's menu.
    /// Mario (seed): 125 points; prizes at 100, 150, 200 points; the first one handed over.</summary>
    public class PremiTests
    {
        const string Situazione = "SituazionePremi \"Situazione punti\"";

        [Fact]
        public void PremiMostraPuntiProssimoPremioElencoEMieiPremi()
        {
            using var s = new Session();
            s.StartAsCustomer();
            Assert.DoesNotContain("Hai un premio da ritirare", s.Run("show"));
            s.Open("Premi", Situazione);
            Assert.Matches(@"Label: Punti raggiunti\s+\d+ Label: 125\s+\d+ Label: Punti al prossimo premio\s+\d+ Label: 150\s+" +
                @"\d+ Label: Prossimo premio\s+\d+ Label: Olio da barba in regalo", s.Wait("Label: Olio da barba in regalo"));

            s.Run("tap Elenco premi");
            Assert.Matches(@"item: Sconto 5 euro \| 100 punti[\s\S]*item: Olio da barba in regalo \| 150 punti[\s\S]*item: Taglio omaggio \| 200 punti",
                s.Wait("CollectionView: 3 items"));
            Assert.Equal(new[] { "#FF43A047", "#FFF9A825", "#FFE53935" },
                Discendenti(Scheda(1)).OfType<BoxView>().Where(b => b.WidthRequest == 5).Select(b => b.BackgroundColor.ToHex()));

            s.Run("tap I miei premi");
            Assert.Contains("item: " + DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy") + " | Sconto 5 euro | 100 punti", s.Wait("CollectionView: 1 items"));
            Assert.Equal(new[] { "check" }, Consegne());
        }

        /// <summary>A prize earned and not handed over: the home page announces it, and my prizes show it not yet handed over.</summary>
        [Fact]
        public void UnPremioDaRitirareSiAnnunciaInHomeEInMieiPremi()
        {
            using var s = new Session();
            s.Server.State.PremiClienti.Add(new PremioCliente { ID = 2, ID_Cliente = 88, ID_Premio = 2, Data = DateTime.Today.AddDays(-1) });
            s.StartAsCustomer();
            s.Wait("Label: Hai un premio da ritirare in salone!");
            s.Tap("Chiudi");
            Assert.DoesNotContain("Hai un premio da ritirare", s.Run("show"));

            s.Open("Premi", Situazione);
            s.Run("tap I miei premi");
            Assert.Matches(@"item: " + DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy") + @" \| Olio da barba in regalo \| 150 punti[\s\S]*item: .* \| Sconto 5 euro",
                s.Wait("CollectionView: 2 items"));
            Assert.Equal(new[] { "grayuncheck", "check" }, Consegne());
        }

        /// <summary>A tab of Premi (0 SituazionePremi, 1 ElencoPremi, 2 MieiPremi).</summary>
        static Page Scheda(int n) => Screen.Chain(Screen.Top()).OfType<TabbedPage>().Last().Children[n];

        /// <summary>The mark shown beside each of my prizes, in order: "check" handed over, "grayuncheck" not yet (the Host
        /// prints no name for a resource image).</summary>
        static string[] Consegne() => Discendenti(Scheda(2)).OfType<Image>()
            .Where(i => i.IsVisible && i.Source is UriImageSource u && u.Uri.OriginalString.EndsWith("check.svg"))
            .Select(i => ((UriImageSource)i.Source).Uri.OriginalString.Split('.')[^2]).ToArray();

        static IEnumerable<Element> Discendenti(Element e) =>
            ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Discendenti(c)));
    }
}
