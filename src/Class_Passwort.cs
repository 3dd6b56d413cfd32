using System.Security.Cryptography;

namespace VeldeFen
{
    /// <summary>
    /// Komplexitätsrichtlinie für Passwörter und Passwortgenerator.
    /// </summary>
    static class Class_Passwort
    {
        // Erlaubte Zeichen, nach Zeichenklassen getrennt
        private const string Grossbuchstaben = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Kleinbuchstaben = "abcdefghijklmnopqrstuvwxyz";
        private const string Zahlen = "1234567890";
        private const string Sonderzeichen = "!$%()=?*+:<>";

        /// <summary>
        /// Prüft die Komplexitätsrichtlinie: mindestens 12 Zeichen, mindestens ein Großbuchstabe,
        /// ein Kleinbuchstabe, eine Zahl und ein Sonderzeichen aus !$%()=?*+:&lt;&gt;.
        /// </summary>
        public static bool ValidatePassword(string passwort)
        {
            if (passwort == null || passwort.Length < 12) return false;

            return passwort.IndexOfAny(Grossbuchstaben.ToCharArray()) != -1
                && passwort.IndexOfAny(Kleinbuchstaben.ToCharArray()) != -1
                && passwort.IndexOfAny(Zahlen.ToCharArray()) != -1
                && passwort.IndexOfAny(Sonderzeichen.ToCharArray()) != -1;
        }

        /// <summary>
        /// Erzeugt ein zufälliges Passwort mit 16 Zeichen, das der Komplexitätsrichtlinie entspricht.
        /// </summary>
        public static string Passwort()
        {
            string zeichen = Grossbuchstaben + Kleinbuchstaben + Zahlen + Sonderzeichen;
            byte[] zufall = new byte[1];
            string passwort;

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                do
                {
                    passwort = "";
                    while (passwort.Length < 16)
                    {
                        rng.GetBytes(zufall);
                        // Nur Werte unterhalb eines Vielfachen der Zeichenanzahl verwenden, damit jedes Zeichen gleich wahrscheinlich ist
                        if (zufall[0] < 256 - 256 % zeichen.Length)
                            passwort += zeichen[zufall[0] % zeichen.Length];
                    }
                } while (!ValidatePassword(passwort));
            }
            return passwort;
        }
    }
}
