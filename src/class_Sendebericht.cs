using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace VeldeFen
{
    /// <summary>
    /// Sendebericht: ein Eintrag je Versand in log\History\Jahr-Monat\Jahr-Monat-Tag.log
    /// </summary>
    class class_Sendebericht
    {
        /// <summary>
        /// Schreibt eine Zeile "Uhrzeit;An;CC;Versandart;Passwort;Betreff;Status" in den Sendebericht des Tages.
        /// </summary>
        public static void EintragEreignis(string an, string cc, string versandart, string passwort, string betreff, string status)
        {
            ClassLogFile Log = new ClassLogFile();
            try
            {
                DateTime jetzt = DateTime.Now;
                string ordner = Thread.GetDomain().BaseDirectory + @"log\History\" + jetzt.ToString("yyyy-MM");
                Directory.CreateDirectory(ordner);

                // ";" trennt die Felder, deshalb wird es innerhalb eines Feldes ersetzt
                string[] felder = { jetzt.ToString("HH:mm:ss"), an, cc, versandart, passwort, betreff, status };
                StreamWriter writ = new StreamWriter(ordner + @"\" + jetzt.ToString("yyyy-MM-dd") + ".log", true);
                writ.WriteLine(string.Join(";", felder.Select(feld => (feld ?? "").Replace(';', ','))));
                writ.Flush();
                writ.Close();
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Sendebericht -> Eintrag für Email an " + an + " konnte nicht geschrieben werden. Grund: " + ex.Message);
            }
        }
    }
}
