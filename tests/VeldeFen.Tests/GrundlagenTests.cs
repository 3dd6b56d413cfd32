/*
 * Tests the settings file with its defaults, clearing folders, measuring folder size, and the
 * application log with its cleanup. All tests share the application base directory. The assembly
 * attribute therefore turns off parallel runs so tests do not clash over the settings, log and
 * temp folders. Each test class instance first calls ClassMSMSettings.CreateFile on settings.xml
 * through the constructor.
 */
using System;
using System.IO;
using System.Threading;
using VeldeFen;
using Xunit;

// Alle Tests arbeiten im selben Anwendungsverzeichnis (settings, log, temp)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeldeFen.Tests
{
    public class GrundlagenTests
    {
        /// <summary>
        /// The string concatenations below assume this path ends with a directory separator.
        /// </summary>
        static readonly string Basis = Thread.GetDomain().BaseDirectory;

        public GrundlagenTests()
        {
            ClassMSMSettings.CreateFile(Basis + @"settings\settings.xml");
        }

        [Fact]
        public void Einstellungen_Standardwerte_Schreiben_Lesen()
        {
            // Deleting the file first makes CreateFile write a fresh file with default values. The
            // folder checks show that CreateFile also creates the settings, temp, mail and log
            // folders.
            File.Delete(Basis + @"settings\settings.xml");
            Assert.Equal("ok", ClassMSMSettings.CreateFile(Basis + @"settings\settings.xml"));
            foreach (string ordner in new[] { "settings", "temp", "mail", @"log\Application", @"log\History" })
                Assert.True(Directory.Exists(Basis + ordner), ordner);

            ClassMSMSettings settings = new ClassMSMSettings(Basis + @"settings\settings.xml");
            Assert.Equal("10", settings.GetValue("app_params", "warning_mb"));
            Assert.Equal("SMTP", settings.GetValue("app_params", "mailsend"));
            Assert.Equal("true", settings.GetValue("app_params", "password_komplex"));
            Assert.Equal("keinen", settings.GetValue("mail_params", "SMTPCrypt"));
            Assert.Equal("Daten", settings.GetValue("mail_params", "Dateiname_Anhang"));
            Assert.True(Directory.Exists(settings.GetValue("app_params", "attachment_path")));

            Assert.Equal("ok", settings.SetValue("mail_params", "SMTPPort", "587"));
            Assert.Equal("587", settings.GetValue("mail_params", "SMTPPort"));
            // Unknown keys give "fehler" instead of throwing, for both reading and writing.
            Assert.Equal("fehler", settings.GetValue("app_params", "gibt_es_nicht"));
            Assert.Equal("fehler", settings.SetValue("app_params", "gibt_es_nicht", "x"));
        }

        [Fact]
        public void Ordner_Leeren_Entfernt_Unterordner_Und_Schreibgeschuetzte_Dateien()
        {
            string ordner = Basis + "leeren_test";
            Directory.CreateDirectory(Path.Combine(ordner, "a", "b"));
            File.WriteAllText(Path.Combine(ordner, "a", "b", "datei.txt"), "x");
            File.WriteAllText(Path.Combine(ordner, "oben.txt"), "x");
            // A read-only file at the top and a file two folders deep must both be removed. Only
            // the contents go; the folder itself stays, since GetFileSystemEntries on it must
            // still succeed.
            File.SetAttributes(Path.Combine(ordner, "oben.txt"), FileAttributes.ReadOnly);

            Assert.Equal("ok", ClassOrdnerLeeren.leere(ordner));
            Assert.Empty(Directory.GetFileSystemEntries(ordner));
            // Clearing a folder that is already empty must also return "ok".
            Assert.Equal("ok", ClassOrdnerLeeren.leere(ordner));
        }

        [Fact]
        public void Ordnergroesse_Zaehlt_Unterordner_Mit()
        {
            string ordner = Basis + "groesse_test";
            Directory.CreateDirectory(Path.Combine(ordner, "unter"));
            File.WriteAllBytes(Path.Combine(ordner, "a.bin"), new byte[100]);
            File.WriteAllBytes(Path.Combine(ordner, "b.bin"), new byte[200]);
            File.WriteAllBytes(Path.Combine(ordner, "unter", "c.bin"), new byte[50]);

            // The recursive size is 100 + 200 + 50 = 350 bytes. Without subfolders it is 300,
            // because unter\c.bin is left out. A missing folder gives 0 instead of an exception.
            Assert.Equal(350, DirectorySize.GetDirectorySize(ordner, true));
            Assert.Equal(300, DirectorySize.GetDirectorySize(ordner, false));
            Assert.Equal(0, DirectorySize.GetDirectorySize(Basis + "gibt_es_nicht", true));
        }

        [Fact]
        public void Logdatei_Eintrag_Und_Bereinigung()
        {
            string ordner = Basis + @"log\Application";
            new ClassLogFile().EintragFehler("Testeintrag " + Guid.NewGuid());
            DateTime heute = DateTime.Now;
            // The daily log name uses day, month and year without leading zeros.
            string logdatei = Path.Combine(ordner, "atCrypt_" + heute.Day + "." + heute.Month + "." + heute.Year + ".log");
            Assert.Contains("FEHLER: Testeintrag", File.ReadAllText(logdatei));

            string alt = Path.Combine(ordner, "alt.log");
            string neu = Path.Combine(ordner, "neu.log");
            File.WriteAllText(alt, "x");
            File.WriteAllText(neu, "x");
            // With files 40 and 20 days old, Clear must delete the older one and keep the newer
            // one as well as today's log. This places the cutoff somewhere between those ages.
            File.SetLastWriteTime(alt, heute.AddDays(-40));
            File.SetLastWriteTime(neu, heute.AddDays(-20));

            new ClassLogFile().Clear();
            Assert.False(File.Exists(alt));
            Assert.True(File.Exists(neu));
            Assert.True(File.Exists(logdatei));
        }
    }
}
