using System.Text.RegularExpressions;

namespace ObneLin.Helpers
{
    public static partial class CheckCodiceFiscale
    {
        // Values of the characters in odd positions (1st, 3rd …) for the control character; digits
        // count as the letter in the same place (0 as A, 1 as B …).
        static readonly int[] ValoriDispari = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };

        /// <summary>
        /// True for a person's Italian tax code: 16 characters (letters in the digit places are
        /// allowed for homonyms) whose last letter matches the control character. Null or blank is
        /// false.
        /// </summary>
        public static bool VerificaCodiceFiscale(string codiceFiscale)
        {
            if (string.IsNullOrWhiteSpace(codiceFiscale))
            {
                return false;
            }
            string cf = codiceFiscale.Trim().ToUpperInvariant();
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
