using System.Text.RegularExpressions;

namespace ObneLin.Helpers
{
    public static partial class CheckCodiceFiscale
    {
        // Values of the characters in odd positions (1st, 3rd …) for the control character; digits
        // count as the letter in the same place (0 as A, 1 as B …).
        static readonly int[] ValoriDispari = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };

        /// <summary>
        /// True for an Italian tax code: 16 characters of a person (letters in the digit places
        /// are allowed for homonyms) whose last letter matches the control character, or the 11
        /// digits of a company whose last digit matches its check digit. Null or blank is false.
        /// </summary>
        public static bool VerificaCodiceFiscale(string codiceFiscale)
        {
            if (string.IsNullOrWhiteSpace(codiceFiscale))
            {
                return false;
            }
            string cf = codiceFiscale.Trim().ToUpperInvariant();
            if (Regex.IsMatch(cf, "^[0-9]{11}$"))
            {
                int somma = 0;
                for (int i = 0; i < 10; i++)
                {
                    int cifra = cf[i] - '0';
                    if (i % 2 == 1)
                    {
                        cifra *= 2;
                        if (cifra > 9) cifra -= 9;
                    }
                    somma += cifra;
                }
                return (10 - somma % 10) % 10 == cf[10] - '0';
            }
            if (!Regex.IsMatch(cf, "^[A-Z]{6}[0-9LMNPQRSTUV]{2}[ABCDEHLMPRST][0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{3}[A-Z]$"))
            {
                return false;
            }
            int totale = 0;
            for (int i = 0; i < 15; i++)
            {
                int posizione = char.IsDigit(cf[i]) ? cf[i] - '0' : cf[i] - 'A';
                totale += i % 2 == 0 ? ValoriDispari[posizione] : posizione;
            }
            return cf[15] == (char)('A' + totale % 26);
        }
    }
}
