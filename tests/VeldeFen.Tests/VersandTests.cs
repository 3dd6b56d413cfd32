/*
 * Tests the password rules and generator, the contact file operations, password-based encryption,
 * the send report, and the license check against the local stub server. Every test uses the shared
 * base directory, and the constructor first calls CreateFile on settings.xml. Several tests read
 * results the way the windows do, splitting on ";" and "#" and unescaping with
 * Uri.UnescapeDataString. They therefore pin the string formats those windows rely on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VeldeFen;
using VeldeFen.Stubs;
using Xunit;

namespace VeldeFen.Tests
{
    public class VersandTests
    {
        static readonly string Basis = Thread.GetDomain().BaseDirectory;

        public VersandTests()
        {
            ClassMSMSettings.CreateFile(Basis + @"settings\settings.xml");
        }

        /// <summary>
        /// Each false case breaks exactly one rule. The 11-character case fails only on length,
        /// while the 12-character case with "&gt;" passes, so the minimum is 12 characters.
        /// </summary>
        [Theory]
        [InlineData("Ab1!Ab1!Ab1", false)]     // zu kurz
        [InlineData("ab1!ab1!ab1!", false)]    // kein Großbuchstabe
        [InlineData("AB1!AB1!AB1!", false)]    // kein Kleinbuchstabe
        [InlineData("Abc!Abc!Abc!", false)]    // keine Zahl
        [InlineData("Abc1Abc1Abc1", false)]    // kein Sonderzeichen
        [InlineData("Abc1Abc1Abc#", false)]    // # ist kein erlaubtes Sonderzeichen
        [InlineData("Abc1Abc1Abc>", true)]
        public void Passwort_Komplexitaetsrichtlinie(string passwort, bool gueltig)
        {
            Assert.Equal(gueltig, Class_Passwort.ValidatePassword(passwort));
        }

        [Fact]
        public void Generierte_Passwoerter_Bestehen_Die_Pruefungen_Der_Fenster()
        {
            Regex erlaubt = new Regex("^[A-Za-z0-9!$%/()=?*+:<>]*$");
            // Repeats 200 times to sample many outputs of Passwort. Each one must pass
            // ValidatePassword and use only the characters in erlaubt.
            for (int i = 0; i < 200; i++)
            {
                string passwort = Class_Passwort.Passwort();
                Assert.True(Class_Passwort.ValidatePassword(passwort), passwort);
                Assert.Matches(erlaubt, passwort);
                // "#" and ";" are the field separators in the contact list and report strings, and
                // '"' is excluded here too.
                Assert.Equal(-1, passwort.IndexOfAny(new[] { '"', '#', ';' }));
            }
        }

        [Fact]
        public void Kontaktliste_Anlegen_Aendern_Loeschen()
        {
            File.Delete(Basis + @"settings\contacts.xml");
            Assert.Equal("ok", ClassKontakt.CreateFile());
            Assert.Equal("ok", ClassKontakt.CreateContact("Anna", "anna@example.org", "Abc1Abc1Abc!", false, true, true, false));
            Assert.Equal("ok", ClassKontakt.CreateContact("Bert", "bert@example.org", "geheim", false, false, false, true));

            // Each contact appears as name#address followed by ";", in the order they were
            // created, including a trailing ";".
            Assert.Equal("Anna#anna@example.org;Bert#bert@example.org;", ClassKontakt.SelectContactList());
            // GetContact returns name;password followed by three flags. The first flag passed to
            // CreateContact is not included, and the others appear in the order second, fourth,
            // third. For example, Anna's false,true,true,false gives true;false;true.
            Assert.Equal("Anna;Abc1Abc1Abc!;true;false;true", ClassKontakt.GetContact("anna@example.org"));
            // Eine vorhandene Adresse wird nicht doppelt angelegt
            Assert.Equal("anna@example.org", ClassKontakt.CreateContact("Anna Neu", "anna@example.org", "x", false, false, false, true));

            Assert.Equal("ok", ClassKontakt.ModifyContact("anna@example.org", "Anna B", "anna@example.org", "neu", false, false, false, true));
            Assert.Equal("Anna B;neu;false;true;false", ClassKontakt.GetContact("anna@example.org"));

            // Eine geänderte Adresse wird übernommen
            Assert.Equal("ok", ClassKontakt.ModifyContact("anna@example.org", "Anna B", "anna.b@example.org", "neu", false, false, false, true));
            // An address that is no longer present gives "", unlike "fehler", which means the file
            // could not be read.
            Assert.Equal("", ClassKontakt.GetContact("anna@example.org"));
            Assert.Equal("Anna B;neu;false;true;false", ClassKontakt.GetContact("anna.b@example.org"));

            Assert.Equal("ok", ClassKontakt.DeleteContact("anna.b@example.org"));
            Assert.Equal("Bert#bert@example.org;", ClassKontakt.SelectContactList());
            Assert.Equal("", ClassKontakt.GetContact("anna.b@example.org"));
        }

        [Fact]
        public void Kontakt_Mit_Trennzeichen_Im_Namen_Wird_Wie_In_Den_Fenstern_Gelesen()
        {
            File.Delete(Basis + @"settings\contacts.xml");
            ClassKontakt.CreateFile();
            // The name contains ";", "#", "%", "<", ">" and "&". The password contains ";" and a
            // literal "%3B", which must come back unchanged, so "%" itself is escaped when stored.
            string name = "Meier; Söhne & <Co> #1 100%";
            Assert.Equal("ok", ClassKontakt.CreateContact(name, "meier@example.org", "Ab1;Ab1%3B", false, true, false, true));

            // Wie Kontakte_Liste.Kontakte_Laden
            string[] eintraege = ClassKontakt.SelectContactList().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] feld = Assert.Single(eintraege).Split('#');
            Assert.Equal(name, Uri.UnescapeDataString(feld[0]));
            Assert.Equal("meier@example.org", Uri.UnescapeDataString(feld[1]));

            // Wie Kontakt_Hinzufuegen.Kontakt_Loaded und Kontakte_Liste.Button_Uebernehmen_Click
            feld = ClassKontakt.GetContact("meier@example.org").Split(';');
            // Five fields prove that the ";" in the name and password do not split the record.
            Assert.Equal(5, feld.Length);
            Assert.Equal(name, Uri.UnescapeDataString(feld[0]));
            Assert.Equal("Ab1;Ab1%3B", Uri.UnescapeDataString(feld[1]));
            Assert.Equal(new[] { "true", "true", "false" }, feld.Skip(2));
        }

        [Fact]
        public void Kontakte_Ohne_Lesbare_Datei_Liefern_Fehler()
        {
            string datei = Basis + @"settings\contacts.xml";
            File.Delete(datei);
            Assert.Equal("fehler", ClassKontakt.SelectContactList());
            Assert.Equal("fehler", ClassKontakt.GetContact("anna@example.org"));
            // With no contacts file, reading, changing and deleting all return "fehler".
            Assert.Equal("fehler", ClassKontakt.ModifyContact("anna@example.org", "Anna", "anna@example.org", "x", false, true, false, false));
            Assert.Equal("fehler", ClassKontakt.DeleteContact("anna@example.org"));

            // A truncated XML file must also give "fehler" for reading. It is deleted afterwards
            // so later tests do not start from a broken file.
            File.WriteAllText(datei, "<Contacts><Contact");
            Assert.Equal("fehler", ClassKontakt.SelectContactList());
            Assert.Equal("fehler", ClassKontakt.GetContact("anna@example.org"));
            File.Delete(datei);
        }

        [Fact]
        public void Verschluesselung_Mit_Passwort()
        {
            string geheim = class_Crypt.EncryptString("Vertraulicher Text", "Abc1Abc1Abc!");
            Assert.Equal("Vertraulicher Text", class_Crypt.DecryptString(geheim, "Abc1Abc1Abc!"));
            // Gleicher Text mit gleichem Passwort ergibt nicht dasselbe Chiffrat
            Assert.NotEqual(geheim, class_Crypt.EncryptString("Vertraulicher Text", "Abc1Abc1Abc!"));
        }

        [Fact]
        public void Sendebericht_Eintrag_Wird_Wie_Im_Fenster_Gelesen()
        {
            // The GUID makes the subject unique, so Single finds exactly this line even though
            // report files build up across test runs.
            string betreff = "Angebot " + Guid.NewGuid();
            class_Sendebericht.EintragEreignis("an@example.org", "leer", "SMTP", "Abc1Abc1Abc!", betreff, "versendet");

            // Wie Window_Sendebericht: Ordner unter log\History, darin Dateien mit ".log"
            string zeile = Directory.GetDirectories(Basis + @"log\History\")
                .SelectMany(ordner => Directory.GetFiles(ordner).Where(datei => datei.Contains(".log")))
                .SelectMany(File.ReadAllLines)
                .Single(z => z.Contains(betreff));
            string[] felder = zeile.Split(';');

            // Seven fields: the time as HH:mm:ss, then the six arguments unchanged, including
            // "leer" as CC.
            Assert.Equal(7, felder.Length);
            Assert.Matches("^[0-9]{2}:[0-9]{2}:[0-9]{2}$", felder[0]);
            Assert.Equal(new[] { "an@example.org", "leer", "SMTP", "Abc1Abc1Abc!", betreff, "versendet" }, felder.Skip(1));
        }

        [Fact]
        public void Lizenzpruefung_Wird_Vom_Lizenzserver_Abgelehnt()
        {
            string lizenzdatei = Basis + @"settings\lizenz.lic";
            File.Delete(lizenzdatei);
            // Without a license file, the check gives "false" and the lock gives "fehler".
            Assert.Equal("false", Class_lizenc_check.check_licence());
            Assert.Equal("fehler", Class_lizenc_check.lock_licence());

            File.WriteAllText(lizenzdatei, "Lizenzdaten " + Guid.NewGuid());
            try
            {
                // The stub listens at the address from Class_lizenc_check.Lizenzserver. It answers
                // every check with status "false" and every lock with "fehler".
                using (Lizenzserver_Stub server = new Lizenzserver_Stub(Class_lizenc_check.Lizenzserver))
                {
                    Assert.Equal("false", Class_lizenc_check.check_licence());
                    // The request body of the check must be exactly the content of the license
                    // file.
                    Assert.Equal(File.ReadAllText(lizenzdatei), server.LetzteAnfrage);
                    Assert.Equal("fehler", Class_lizenc_check.lock_licence());
                }
                // Ohne erreichbaren Server bleibt es bei "false"
                Assert.Equal("false", Class_lizenc_check.check_licence());
            }
            finally
            {
                // Removes the license file even when an assertion fails, so later runs start
                // without one.
                File.Delete(lizenzdatei);
            }
        }
    }
}
