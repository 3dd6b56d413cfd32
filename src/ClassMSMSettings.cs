/*
 * Reads and writes single text values in an XML settings file whose root MSM_Configuration holds
 * the sections app_params and mail_params. An instance is bound to one file path. GetValue and
 * SetValue each reload that file, find the node with an XPath built from the section and element
 * names, and return its text, "ok", or "fehler" after an error entry. The static CreateFile first
 * builds the folder tree under the base directory, then chooses the Versandbox folder, and finally
 * writes the default document that these lookups expect. ClassKontakt writes into the settings
 * folder and ClassLogFile into log\Application, both of which this method creates.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace VeldeFen
{
    class ClassMSMSettings
    {
    
        // Logfile laden
        ClassLogFile Log = new ClassLogFile();
      
        String path = Thread.GetDomain().BaseDirectory;
       //Initialisierung der Variablen
   
        private string ergebnis;
        /// <summary>
        /// Set once by the constructor. Because each call reloads the file from disk, no document
        /// is cached and changes made through other instances are visible on the next call.
        /// </summary>
        private string file;

        /// <summary>
        /// Konstruktor zur Übergabe des Dateinamens
        /// </summary>
        public ClassMSMSettings(string file)
        {
            this.file = file;           
        }
        /// <summary>
        /// XML-File öffnen und Wert auslesen
        /// </summary>
        public string GetValue(string element, string wert)
        {
            try
            {
                // XML Datei laden
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // Knoten suchen und Wert zurückgeben
                XmlNode node = doc.SelectSingleNode("//MSM_Configuration//" + element + @"//" + wert);
                
                // Every step of the XPath uses the descendant axis, so the first node in document
                // order named wert anywhere below element is used. For example, ("app_params",
                // "warning_mb") returns "10" from the default file. If no node matches, node is
                // null, this line throws, and the catch returns "fehler".
                return node.InnerText;
            }
            catch (Exception e)
            {
                Log.EintragFehler("Konfiguration -> Wert " + wert + " konnte nicht aus Abschnitt" + element + " gelesen werden. : " + e.Message);
                return "fehler";
            }
        }

        /// <summary>
        /// XML-File öffnen und Wert ändern
        /// </summary>
        public string SetValue(string abschnitt, string element, string wert)
        {
            try
            {
                // XML Datei laden
                XmlDocument doc = new XmlDocument();
                doc.Load(file);

                // Knoten suchen und Wert ändern
         
                  String xml_pfad = "//MSM_Configuration//" + abschnitt + "//" + element;
                  // This is the same descendant-axis XPath as in GetValue, so a name that appears
                  // in both sections is changed only at its first occurrence.
                  XmlNode node = doc.SelectSingleNode(xml_pfad);
                  // Setting InnerText replaces all content of the node. If the node is missing,
                  // null throws here before Save, so the file stays as it was and "fehler" is
                  // returned.
                  node.InnerText = wert;
                  // Save writes the whole document back, not just the changed node.
                  doc.Save(file);
                  return "ok";
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Konfiguration -> Wert \"" + wert + "\" konnte nicht im Knoten \"" + element + "\" gesetzt werden. Grund: " + ex.Message);
                return "fehler";
            }
        }

        /// <summary>
        /// XML-File Konfiguration erstellen
        /// </summary>
        public static string CreateFile(string file)
    {
                    // Logfile laden
                    ClassLogFile Log = new ClassLogFile();  
                 
                    // Does not need an instance: the file parameter is the target path, and the
                    // folders are always placed under the base directory.
                    try
                    {
                        // Pfadangaben laden
                        String settings_ordner = Thread.GetDomain().BaseDirectory + "settings";
                        String temp_ordner = Thread.GetDomain().BaseDirectory + "temp";
                        String mail_ordner = Thread.GetDomain().BaseDirectory + "mail";
                        String log_ordner = Thread.GetDomain().BaseDirectory + "log";
                        String application_log_ordner = Thread.GetDomain().BaseDirectory + @"log\Application";
                        String history_ordner = Thread.GetDomain().BaseDirectory + @"log\History";
                       
                        // Prüft ob Ordnerstruktur im BaseDirectory vorhanden, ansonsten wird gleich ein neuer erstellt

                        bool exists = System.IO.Directory.Exists(settings_ordner);
                        // The folders are created before the first log entry. The warning further
                        // down can only reach the log if log\Application exists. An error earlier
                        // in this block is logged into a folder that may still be missing, and
                        // then that entry is lost.
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(settings_ordner);
                        }
                        exists = System.IO.Directory.Exists(temp_ordner);
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(temp_ordner);
                        }
                        exists = System.IO.Directory.Exists(mail_ordner);
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(mail_ordner);
                        }

                        exists = System.IO.Directory.Exists(log_ordner);
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(log_ordner);
                        }

                        exists = System.IO.Directory.Exists(application_log_ordner);
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(application_log_ordner);
                        }

                        exists = System.IO.Directory.Exists(history_ordner);
                        if (!exists)
                        {
                            System.IO.Directory.CreateDirectory(history_ordner);
                        }

                        // Prüft ob Ordner atCrypt Versandbox im Bilder-Ordner schon angelegt ist. Falls nein wird dieser im Bilder-Ordner angelegt,
                        // liegt der Bilder-Ordner im Netzwerk, wird die Versandbox im BaseDirectory angelegt.

                        DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

                        String versandbox_pfad = "";
                        // A Pictures folder on a UNC path (starting with \\) or on a drive
                        // reported as DriveType.Network falls back to a Versandbox folder in the
                        // base directory. A Pictures folder on a local drive gets the subfolder
                        // inside Pictures.
                        if (!dir.ToString().StartsWith(@"\\"))
                        {
                            // DriveInfo is built from the root of the Pictures path, such as a
                            // drive letter, so a mapped network drive is caught here even though
                            // its path does not start with \\.
                            DriveInfo info = new DriveInfo(dir.Root.ToString());
                            if (info.DriveType != DriveType.Network)
                            {

                                exists = System.IO.Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + @"\atCrypt Versandbox");
                                if (!exists)
                                {
                                    System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + @"\atCrypt Versandbox");
                                }
                                // The chosen folder becomes the default attachment_path written
                                // below.
                                versandbox_pfad = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + @"\atCrypt Versandbox";


                            }
                            else
                            {
                                exists = System.IO.Directory.Exists(Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox");
                                if (!exists)
                                {
                                    System.IO.Directory.CreateDirectory(Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox");
                                }
                                versandbox_pfad = Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox";
                            }

                        }
                        else
                        {
                            exists = System.IO.Directory.Exists(Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox");
                            if (!exists)
                            {
                                System.IO.Directory.CreateDirectory(Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox");
                            }
                            versandbox_pfad = Thread.GetDomain().BaseDirectory + @"atCrypt Versandbox";
                        }

                       Log.EintragWarnung("Konfiguration -> settings.xml nicht Vorhanden! settings.xml wird mit Standardwerten erstellt");

                       // Settings für die XML-Datei setzen
                       XmlWriterSettings settings = new XmlWriterSettings();
                       
                        settings.Indent = true;
                        settings.IndentChars = "  ";
                        // XmlWriter.Create replaces an existing file, so calling this on a present
                        // settings.xml resets every value to its default.
                        XmlWriter writer = XmlWriter.Create(file, settings);

                        // Basis-XML-Datei erstellen
                    
                        writer.WriteStartDocument();
                        writer.WriteStartElement("MSM_Configuration");
                        writer.WriteComment("Steuerdatei für atCrypt. Bitte nicht editieren!");
                        
                    
                        // Every value is written as element text. GetValue returns it as a string,
                        // so the bools here are the strings "true" and "false", and the numbers 10
                        // and 25 are text too.
                        writer.WriteStartElement("app_params");
                        writer.WriteElementString("version", "leer");
                        writer.WriteElementString("attachment_path",  versandbox_pfad);
                        writer.WriteElementString("desktoplink", "false");
                        writer.WriteElementString("warning", "true");
                        writer.WriteElementString("warning_mb", "10");
                        writer.WriteElementString("mailsend", "SMTP");
                        writer.WriteElementString("send_pwd", "false");
                        writer.WriteElementString("send_copy", "false");
                        writer.WriteElementString("autostart", "false");
                        writer.WriteElementString("minimized", "false");
                        writer.WriteElementString("password_komplex", "true");
                        writer.WriteElementString("VP", "void");
                        writer.WriteElementString("VP_contact", "void");
                        writer.WriteEndElement();  
                  
                        writer.WriteStartElement("mail_params");
                        writer.WriteElementString("MAPI_test_ok", "false");
                        writer.WriteElementString("SMTP_test_ok", "false");
                        writer.WriteElementString("UseSignature", "false");
                        writer.WriteElementString("SMTPName", "Angezeigter Name");
                        writer.WriteElementString("SMTPSenderAdress", "Emailadresse Absender");
                        writer.WriteElementString("SMTPServerAdress", "SMTP Serveradresse");
                        writer.WriteElementString("SMTPPort", "25");
                        writer.WriteElementString("SMTPUser", "SMTP Benutzer");
                        writer.WriteElementString("SMTPPassword", "void");
                        writer.WriteElementString("SMTPCrypt", "keinen");
                        writer.WriteElementString("Dateiname_Anhang", "Daten");
                        writer.WriteEndElement();


                        // Closes MSM_Configuration. Both sections must stay nested under this
                        // root, because the XPaths in GetValue and SetValue start at
                        // //MSM_Configuration.
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        writer.Close();
                        return "ok";
                    }
                    catch (Exception ex)
                    {
                        Log.EintragFehler("Konfiguration -> settings.xml konnte nicht erstellt werden. : " + ex.Message);
                        return "fehler";
                    }  
    }
    
    }
    }
