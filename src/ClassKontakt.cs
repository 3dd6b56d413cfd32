/*
 * Stores contacts in settings\contacts.xml under the application base directory, one Contact
 * element per email address with a Parameter child that holds the name, password and flags. Each
 * static method reloads the file from disk, reads or edits it with LINQ to XML and saves it again,
 * so no state is kept between calls except the file itself. Every method except CreateFile needs
 * the Contacts root that CreateFile writes. Results are plain strings: "ok", "fehler" after an
 * error entry via ClassLogFile, or delimited text whose fields are escaped with Maskieren.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using System.Windows;
using System.Linq;
using System.Threading;

namespace VeldeFen
{
    class ClassKontakt
    {
        // Logfile laden
        ClassLogFile Log = new ClassLogFile();
        
        // Initialisierung der Variablen
        private string file  = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";
        private string ergebnis;

        /// <summary>
        /// Kontaktdatei für atCrypt erstellen
        /// </summary>
        public static string CreateFile()
        {
            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Variable laden
            try
            {
                 // The path is built here, but the settings folder is not created here.
                 // ClassMSMSettings.CreateFile creates it. If the folder is missing,
                 // XmlWriter.Create throws and the method returns "fehler".
                 String path = Thread.GetDomain().BaseDirectory + "settings";
                 // The warning is written before the file, so it appears even when writing then
                 // fails and an error entry follows it.
                 Log.EintragWarnung("Konfiguration -> contacts.xml nicht Vorhanden! contacts.xml wird mit Standardwerten erstellt");
 
                 // Settings für die XML-Datei setzen
                 XmlWriterSettings settings = new XmlWriterSettings();
                 settings.Indent = true;
                 settings.IndentChars = "  ";
 
                 // Basis-XML-Datei erstellen
                 XmlWriter writer = XmlWriter.Create(path + @"\contacts.xml", settings);
                 // XmlWriter.Create on a path replaces an existing file, so calling this on a
                 // filled contacts.xml discards every stored contact.
                 writer.WriteStartDocument();
                 writer.WriteStartElement("Contacts");
                 writer.WriteComment("Kontakte für atCrypt. Bitte nicht editieren!");
                 // WriteEndDocument also closes the still-open Contacts element. The result is an
                 // empty Contacts root that holds only the comment, which is the root the other
                 // methods look up with doc.Element("Contacts").
                 writer.WriteEndDocument();
                 writer.Flush();
                 writer.Close();
                 return "ok"; 
             }
             catch (Exception er)
             {
                 Log.EintragFehler("Konfiguration -> contacts.xml konnte nicht erstellt werden. : " + er.Message);
                 return "fehler";
             }
        }

        /// <summary>
        /// Kontakt erstellen
        /// </summary>
        public static string CreateContact(string name, string email, string passwort, bool senden_per_mail, bool sfx, bool rename, bool zip)
        {
            // BaseDirectory already ends with a separator, so plain concatenation gives a valid
            // path.
            string file  = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";

            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Prüft, ob Kontakt schon Vorhanden
            try
            {
                // XElement.Load returns the Contacts root itself, so Elements("Contact") reads its
                // direct children. This load exists only for the duplicate check; the save below
                // loads the file a second time.
                XElement xml = XElement.Load(file);
                // Matching is plain string equality and therefore case-sensitive: two addresses
                // that differ only in letter case count as two contacts. A Contact without an
                // Email attribute casts to null and never matches a non-null email.
                var xmllist = from el in xml.Elements("Contact")
                              where (string)el.Attribute("Email") == email
                              select el;

                foreach (XElement item in xmllist)
                {
                    if (!item.IsEmpty || item != null)
                    {
                        // Returning the email itself, rather than "ok" or "fehler", tells the
                        // caller that the address already exists; nothing is written in that case.
                        return email;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed file ends the method here, before any save is tried.
                Log.EintragFehler("Kontakt speichern -> Attribut Email konnte den Wert " + email + " in Datei contacts.xml nicht ermitteln. Grund: " + ex.Message);
                return "fehler";
            }

            // Kontakt speichern
            try 
            {
               // The new Contact is appended as the last child of the root. The bool values are
               // written as "true"/"false", which GetContact later returns unchanged.
               XDocument doc = XDocument.Load(file);
               XElement root = doc.Element("Contacts");
               root.Add(new XElement("Contact",
                            new XAttribute("Email", email),
                            new XElement("Parameter",
                            new XAttribute("Name", name),
                            new XAttribute("Passwort", passwort),
                            new XAttribute("SFX", sfx),
                            new XAttribute("ZIP", zip),
                            new XAttribute("Umbenennen", rename))));
               doc.Save(file);
               return "ok";
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Kontakt speichern -> Kontakt " + name + " konnte in Datei contacts.xml nicht gespeichert werden. Grund: " + ex.Message);
                return "fehler";
            }
         }

        /// <summary>
        /// Kontakt bearbeiten
        /// </summary>
        public static string ModifyContact(string oldemail, string name, string email, string passwort, bool senden_per_mail, bool sfx, bool rename, bool zip)
        {
            // Dateipfad und -namen angeben 
            string file = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";

            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Kontakt ändern
            try
            {
                // The contact is found by oldemail, then Email and all five Parameter attributes
                // are overwritten. Passing the same value for oldemail and email edits a contact
                // in place.
                XDocument doc = XDocument.Load(file);
                XElement root = doc.Element("Contacts");
                var xmllist = from el in root.Elements("Contact")
                          where (string)el.Attribute("Email") == oldemail
                          select el;
                foreach (XElement item in xmllist)
                {
                    if (!item.IsEmpty || item != null)
                    {
            
                        // If a Contact has no Parameter child, parameter is null and the
                        // SetAttributeValue below throws. The Email change already made at that
                        // point is only in memory, because Save comes after the loop, so the file
                        // stays unchanged and "fehler" is returned.
                        XElement parameter = item.Element("Parameter");

                        item.SetAttributeValue("Email", email);
                        parameter.SetAttributeValue("Name", name);
                        parameter.SetAttributeValue("Passwort", passwort);
                        parameter.SetAttributeValue("SFX", sfx);
                        parameter.SetAttributeValue("ZIP", zip);
                        parameter.SetAttributeValue("Umbenennen", rename);
                    }
                }
                // The file is saved even when nothing matched, so an unknown oldemail still
                // returns "ok" with unchanged content.
                doc.Save(file);
                return "ok";
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Kontakt speichern -> Kontakt " + name + " konnte in Datei contacts.xml nicht geändert werden. Grund: " + ex.Message);
                return "fehler";
            }
        }

        /// <summary>
        /// Kontakt auswählen und Einstellungswerte Rückgabe
        /// </summary>
        public static string SelectContactList()
        {
            // Dateipfad und -namen angeben 
            string file = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";

            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Kontaktliste aus XML-Datei lesen
            try
            {
                XDocument doc = XDocument.Load(file);
                XElement root = doc.Element("Contacts");
                // Contacts without an Email attribute are left out of the list.
                var xmllist = from el in root.Elements("Contact")
                              where (string)el.Attribute("Email") != null
                              select el;
                // Each contact adds "Name#Email;". For example, two contacts (N1, E1) and (N2, E2)
                // give "N1#E1;N2#E2;", with a trailing ";". A file without contacts gives an empty
                // string.
                String Ergebnis = "";
                foreach (XElement item in xmllist)
                { 
                     if (!item.IsEmpty || item != null)
                     {
                          XAttribute email = item.Attribute("Email");
                          
                          XElement Parameter = item.Element("Parameter");

                          // If a contact lacks the Parameter element or its Name attribute, this
                          // access throws and the whole list becomes "fehler".
                          XAttribute Name = Parameter.Attribute("Name");
                          Ergebnis += Maskieren(Name.Value);
                          Ergebnis += "#";
                          Ergebnis += Maskieren(email.Value);
                          Ergebnis += ";";

                     }
                }
                return Ergebnis;             
             }
             catch (Exception er)
             {
                 Log.EintragFehler("Kontakte auflisten -> Kontaktliste konnte nicht aus Datei " + file + " Ausgelesen werden. Grund: " + er.Message);
                 return "fehler";
             }
        }

        /// <summary>
        /// Kontakt löschen
        /// </summary>
        public static string DeleteContact(string email)
        {
            // Dateipfad und -namen angeben 
            string file = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";

            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Kontakt löschen
            try
            {
                // An email that matches nothing still saves the unchanged document and returns
                // "ok".
                XDocument doc = XDocument.Load(file);
                XElement root = doc.Element("Contacts");
                var xmllist = from el in root.Elements("Contact")
                              where (string)el.Attribute("Email") == email
                              select el;
                foreach (XElement item in xmllist)
                {
                    if (!item.IsEmpty || item != null)
                    {
                        item.Remove();
                    }
                }
                doc.Save(file);
                return "ok";
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Kontakt löschen -> Kontakt " + email + " konnte in Datei contacts.xml nicht gelöscht werden. Grund: " + ex.Message);
                return "fehler";
            }
        }

        /// <summary>
        /// Returns "Name;Passwort;SFX;ZIP;Umbenennen" for the contact with this email, for example
        /// "N1;pw;true;false;true". It returns an empty string when no contact matches.
        /// </summary>
        public static string GetContact(string email)
        {
            // Dateipfad und -namen angeben 
            string file = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";
            string Ergebnis = "";

            // Logfile laden
            ClassLogFile Log = new ClassLogFile();

            // Kontaktliste aus XML-Datei lesen
            try
            {
                XDocument doc = XDocument.Load(file);
                XElement root = doc.Element("Contacts");
                var xmllist = from el in root.Elements("Contact")
                              where (string)el.Attribute("Email") == email
                              select el;
                foreach (XElement item in xmllist)
                {
                    if (!item.IsEmpty || item != null)
                     {
                        XElement parameter = item.Element("Parameter");
                        
                        // Plain assignment, not +=: if several contacts share the email, only the
                        // last one's values remain in the result.
                        Ergebnis = Maskieren(parameter.Attribute("Name").Value);
                        Ergebnis += ";";
                        Ergebnis += Maskieren(parameter.Attribute("Passwort").Value);
                        Ergebnis += ";";
                        // The flags are not escaped because CreateContact and ModifyContact write
                        // only "true" or "false" into them.
                        Ergebnis += parameter.Attribute("SFX").Value;
                        Ergebnis += ";";
                        Ergebnis += parameter.Attribute("ZIP").Value;
                        Ergebnis += ";";
                        Ergebnis += parameter.Attribute("Umbenennen").Value;
                    }
                 }
                return Ergebnis;
            }
            catch (Exception er)
            {
                Log.EintragFehler("Kontakte auflisten -> Kontaktliste konnte nicht aus Datei " + file + " Ausgelesen werden. Grund: " + er.Message);
                return "fehler";
            }
        }

        /// <summary>
        /// ";" und "#" trennen die Felder der Rückgabe von GetContact und SelectContactList. Innerhalb
        /// eines Wertes werden sie und "%" wie in einer URL maskiert; der Aufrufer liest das Feld mit
        /// Uri.UnescapeDataString zurück.
        /// </summary>
        private static string Maskieren(string wert)
        {
            // "%" is replaced first, so the "%" in the inserted "%3B" and "%23" is not escaped a
            // second time. For example, "a%;b" becomes "a%25;b" and then "a%25%3Bb", which
            // Uri.UnescapeDataString turns back into "a%;b".
            return wert.Replace("%", "%25").Replace(";", "%3B").Replace("#", "%23");
        }
     }
}
