/*
 * Appends timestamped lines to one log file per day in log\Application under the base directory.
 * The file name is the path prefix plus day.month.year plus ".log". The time prefix and the file
 * date are fixed when an instance is built, so each instance writes the time and the day of its
 * construction. The callers in this code create a new instance for each operation. Each write
 * opens the file in append mode, writes and closes it, and swallows any exception. Clear deletes
 * old files, and the StartString methods write a banner of settings read through ClassMSMSettings.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace VeldeFen
{
    class ClassLogFile
    {
        // Initialisierung der Variablen
        private string path = Thread.GetDomain().BaseDirectory + @"log\Application\atCrypt_"; 
        /// <summary>
        /// This must be the folder of the path prefix, because Clear looks for old files only here.
        /// </summary>
        private string Applikation_Folder = Thread.GetDomain().BaseDirectory + @"log\Application"; 
        private string LogFormat;
        private string EintragDate; 
   
        /// <summary>
        /// Both stamps are taken once. An instance kept alive past midnight goes on writing into
        /// the previous day's file, with the old time in front of every line.
        /// </summary>
        public ClassLogFile() // setzt Zeitstempel und Datum für die Logeinträge
        {
            // The line prefix follows the current culture's short date and long time formats, so
            // its look depends on the system settings. The file name below does not depend on the
            // culture.
            LogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
            string year = DateTime.Now.Year.ToString();
            string month = DateTime.Now.Month.ToString();
            string day = DateTime.Now.Day.ToString();
            // The numbers are not zero-padded: day 5 of month 3 gives "5.3." followed by the year.
            // Files from days 5.3 and 15.3 therefore sort by text, not by date.
            EintragDate = day + "." + month + "." + year;
        }
        public void Clear() // löscht Logdateien, die älter als 31 Tage sind
        {
            try
            {
                 
                // If the folder is missing, GetFiles throws and the empty catch ends Clear without
                // effect.
                DirectoryInfo Dir = new DirectoryInfo(Applikation_Folder);
                FileInfo[] fi = Dir.GetFiles();
                // The cutoff is the current moment minus 31 days, compared against each file's
                // last write time, so a file written to today is kept whatever its name says.
                DateTime previousDate = DateTime.Now.AddDays(-31);
            for (int i = 0; i <  fi.Length; i++) 
            {
               if (fi[i].LastWriteTime < previousDate)
               {
                  // An exception here, for example from a file in use, leaves the loop through the
                  // outer catch, so the remaining files are not checked on this call.
                  File.Delete(Applikation_Folder  + @"\" + fi[i].Name);
                }
            }
          }
          catch
          {
        
          }
        }
        /// <summary>
        /// EintragEreignis, EintragFehler and EintragWarnung differ only in the tag after the time
        /// prefix. Each call opens and closes the file, so entries from separate instances appear
        /// in the order of the calls.
        /// </summary>
        public void EintragEreignis(string eintrag)
        {
            try
            {
                
                // With append set to true, StreamWriter creates the file if it is missing, but not
                // the folder. Without log\Application, the constructor throws and the entry is
                // silently lost.
                StreamWriter writ = new StreamWriter(path + EintragDate + ".log", true);
                writ.WriteLine(LogFormat + "EREIGNIS: " + eintrag);
                writ.Flush();
                writ.Close();
            }
            catch
            {

            }
        }

        public void EintragFehler(string eintrag) // erstellt File, falls noch nicht vorhanden, und schreibt zusätzlichen Logeintrag
        {
            try
            {
                StreamWriter writ = new StreamWriter(path + EintragDate + ".log", true);
                writ.WriteLine(LogFormat + "FEHLER: " + eintrag);
                writ.Flush();
                writ.Close();
              
              
            }
            catch
            {

            }
        }
        public void EintragWarnung(string eintrag) // erstellt File, falls noch nicht vorhanden, und schreibt zusätzlichen Logeintrag
        {
            try
            {
               
                StreamWriter writ = new StreamWriter(path + EintragDate + ".log", true);
                writ.WriteLine(LogFormat + "WARNUNG: " + eintrag);
                writ.Flush();
                writ.Close();
            }
            catch
            {

            }
        }
        public void StartStringDemo()
        {
            try
            {
                // Each GetValue below loads settings.xml again. A missing file or node shows up as
                // "fehler" in the banner, and GetValue also tries to log its own error entry.
                ClassMSMSettings GetSetting = new ClassMSMSettings(Thread.GetDomain().BaseDirectory + @"settings\settings.xml");
                        
                StreamWriter writ = new StreamWriter(path + EintragDate + ".log", true);
                writ.WriteLine(" ");
                writ.WriteLine("#######################################################");
                writ.WriteLine("atCrypt " + GetSetting.GetValue("app_params", "version") + " Demoversion gestartet");
                writ.WriteLine("---------------- Programmparameter --------------------");
                writ.WriteLine("- Versandbox Pfad:  " + GetSetting.GetValue("app_params", "attachment_path"));
                writ.WriteLine("- Warnung bei Anhanggrösse:  " + GetSetting.GetValue("app_params", "warning"));
                writ.WriteLine("- Warnung Schwellenwert:  " + GetSetting.GetValue("app_params", "warning_mb"));
                writ.WriteLine("- Emailversand via:  " + GetSetting.GetValue("app_params", "mailsend"));
                writ.WriteLine("- MSM Autostart:  " + GetSetting.GetValue("app_params", "autostart"));
                writ.WriteLine("- Gestartet minimiert:  " + GetSetting.GetValue("app_params", "minimized"));
                writ.WriteLine("- Passwortkomplexität:  " + GetSetting.GetValue("app_params", "password_komplex"));
                writ.WriteLine("---------------- SMTP Einstellungen ------------------");
                writ.WriteLine("- Absender Name:  " + GetSetting.GetValue("mail_params", "SMTPName"));
                writ.WriteLine("- Absender email:  " + GetSetting.GetValue("mail_params", "SMTPSenderAdress"));
                writ.WriteLine("- SMTP Server:  " + GetSetting.GetValue("mail_params", "SMTPServerAdress"));
                writ.WriteLine("- SMTP Benutzername:   " + GetSetting.GetValue("mail_params", "SMTPUser"));
                writ.WriteLine("- SMTP Verschlüsselung:  " + GetSetting.GetValue("mail_params", "SMTPCrypt"));
                writ.WriteLine("- SMTP Port:  " + GetSetting.GetValue("mail_params", "SMTPPort"));
                writ.WriteLine("------------------------------------------------------");
                writ.Flush();
                writ.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Identical to StartStringDemo except for the word "Vollversion" in the heading line, so
        /// changes to the banner layout belong in both methods.
        /// </summary>
        public void StartStringVoll()
        {
            try
            {
                ClassMSMSettings GetSetting = new ClassMSMSettings(Thread.GetDomain().BaseDirectory + @"settings\settings.xml");

                StreamWriter writ = new StreamWriter(path + EintragDate + ".log", true);
                writ.WriteLine(" ");
                writ.WriteLine("#######################################################");
                writ.WriteLine("atCrypt " + GetSetting.GetValue("app_params", "version") + " Vollversion gestartet");
                writ.WriteLine("---------------- Programmparameter --------------------");
                writ.WriteLine("- Versandbox Pfad:  " + GetSetting.GetValue("app_params", "attachment_path"));
                writ.WriteLine("- Warnung bei Anhanggrösse:  " + GetSetting.GetValue("app_params", "warning"));
                writ.WriteLine("- Warnung Schwellenwert:  " + GetSetting.GetValue("app_params", "warning_mb"));
                writ.WriteLine("- Emailversand via:  " + GetSetting.GetValue("app_params", "mailsend"));
                writ.WriteLine("- MSM Autostart:  " + GetSetting.GetValue("app_params", "autostart"));
                writ.WriteLine("- Gestartet minimiert:  " + GetSetting.GetValue("app_params", "minimized"));
                writ.WriteLine("- Passwortkomplexität:  " + GetSetting.GetValue("app_params", "password_komplex"));
                writ.WriteLine("---------------- SMTP Einstellungen ------------------");
                writ.WriteLine("- Absender Name:  " + GetSetting.GetValue("mail_params", "SMTPName"));
                writ.WriteLine("- Absender email:  " + GetSetting.GetValue("mail_params", "SMTPSenderAdress"));
                writ.WriteLine("- SMTP Server:  " + GetSetting.GetValue("mail_params", "SMTPServerAdress"));
                writ.WriteLine("- SMTP Benutzername:   " + GetSetting.GetValue("mail_params", "SMTPUser"));
                writ.WriteLine("- SMTP Verschlüsselung:  " + GetSetting.GetValue("mail_params", "SMTPCrypt"));
                writ.WriteLine("- SMTP Port:  " + GetSetting.GetValue("mail_params", "SMTPPort"));
                writ.WriteLine("------------------------------------------------------");
                writ.Flush();
                writ.Close();
            }
            catch
            {

            }
         }
    }
}
