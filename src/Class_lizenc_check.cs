using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace VeldeFen
{
    /// <summary>
    /// Lizenzprüfung und Lizenzsperre über den Lizenzserver. Die Adresse des Servers steht in der
    /// Konfigurationsdatei der Anwendung (appSettings, Schlüssel "Lizenzserver").
    /// </summary>
    static class Class_lizenc_check
    {
        // Lizenzdatei im Anwendungsverzeichnis
        private static string licencefile = Thread.GetDomain().BaseDirectory + @"settings\lizenz.lic";

        /// <summary>
        /// Adresse des Lizenzservers aus der Konfigurationsdatei
        /// </summary>
        public static string Lizenzserver
        {
            get { return ConfigurationManager.AppSettings["Lizenzserver"]; }
        }

        /// <summary>
        /// Sendet den Inhalt der Lizenzdatei an den Lizenzserver und gibt dessen Antwort zurück:
        /// Lizenznehmer;...;Strasse;Hausnummer;PLZ;Ort;Email;...;Status. Ohne Lizenzdatei, ohne
        /// Verbindung oder bei Status "false" ist das Ergebnis "false".
        /// </summary>
        public static string check_licence()
        {
            if (!File.Exists(licencefile)) return "false";

            ClassLogFile Log = new ClassLogFile();
            try
            {
                string antwort = Anfrage("check");
                string[] feld_daten = antwort.Split(';');
                if (feld_daten.Length < 10 || feld_daten[9] == "false")
                {
                    Log.EintragWarnung("Lizenzprüfung -> Lizenz wurde vom Lizenzserver nicht bestätigt.");
                    return "false";
                }
                return antwort;
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Lizenzprüfung -> Lizenz konnte nicht geprüft werden. Grund: " + ex.Message);
                return "false";
            }
        }

        /// <summary>
        /// Lässt die Lizenz der Lizenzdatei auf dem Lizenzserver sperren: "ok" wenn der Server die
        /// Sperre bestätigt, sonst "fehler".
        /// </summary>
        public static string lock_licence()
        {
            ClassLogFile Log = new ClassLogFile();
            try
            {
                if (Anfrage("lock") == "ok") return "ok";
                Log.EintragFehler("Lizenzsperre -> Sperre wurde vom Lizenzserver nicht bestätigt.");
                return "fehler";
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Lizenzsperre -> Lizenzserver konnte nicht erreicht werden. Grund: " + ex.Message);
                return "fehler";
            }
        }

        // Inhalt der Lizenzdatei an den Lizenzserver senden und die Antwort zurückgeben
        private static string Anfrage(string aktion)
        {
            string inhalt = File.ReadAllText(licencefile);
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.UploadString(Lizenzserver.TrimEnd('/') + "/" + aktion, inhalt).Trim();
            }
        }
    }
}
