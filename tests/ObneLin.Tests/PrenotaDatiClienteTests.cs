using System.Linq;
using Xunit;

namespace ObneLin.Tests
{
    /// <summary>Booking asks for the phone number, the name of an Apple account and the tax code where the salon
    /// issues electronic invoices, each asked until it is valid.</summary>
    public class PrenotaDatiClienteTests
    {
        [Fact]
        public void TelefonoNomeECodiceFiscaleChiestiFinoAUnValoreValido()
        {
            // Anna signed in with Apple, which named her "Utente Apple".
            using var p = new Prova(89, 2, prima: q => { q.Impostazioni.MultiSelezione = false; q.Stato.Cliente(89).Descrizione = "Utente Apple"; });
            // One service at a time: its tap asks the tax code, which may wait until the confirmation.
            Assert.Contains("[prompt] Per prenotare serve il codice fiscale: Inserisci il tuo codice fiscale", p.S.Tap("Taglio uomo"));
            Assert.Contains("[alert] Codice fiscale obbligatorio: Inserisci un codice fiscale valido prima della conferma.", p.S.Run("answer cancel"));
            p.S.Run("answer OK");
            p.S.Tap("Marco");
            p.ScegliData(Prova.Giorno());
            Assert.Contains("[prompt] Devi inserire il tuo numero di cellulare", p.S.Tap("Button: 09:00"));
            Assert.Contains("[prompt] Devi inserire il tuo numero di cellulare", p.S.Run("answer 3471234567"));
            Assert.Contains("[prompt] Devi inserire il tuo Nome: Nome e Cognome", p.S.Run("answer +393471234567"));
            Assert.Contains("[prompt] Devi inserire il tuo Nome", p.S.Run("answer utente apple"));
            p.S.Run("answer Anna Verdi");

            Assert.Contains("[prompt] Per prenotare serve il codice fiscale", p.S.Tap("Button: Conferma"));
            Assert.Contains("[alert] Codice fiscale obbligatorio: Inserisci un codice fiscale valido.", p.S.Run("answer VRDNNA85M41F205A"));
            Assert.Contains("[prompt] Per prenotare serve il codice fiscale", p.S.Run("answer OK"));
            p.S.Run("answer vrdnna85m41f205g");

            Assert.Equal(("3471234567", "VRDNNA85M41F205G"), (p.Stato.ClienteNeutro(2).NCellulare, p.Stato.ClienteNeutro(2).CodiceFiscale));
            Assert.Equal("Anna Verdi", p.Stato.Cliente(89).Descrizione);
            Assert.Equal(89, Assert.Single(p.Nuove).ID_Cliente);
        }
    }
}
