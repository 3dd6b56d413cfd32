/*
 * Runs a tray-resident tool that watches one folder and hands its contents to a send workflow. The
 * constructor builds a Windows Forms tray icon and context menu. Window_Loaded runs the licence
 * dialog, reads every option through MSMConfig and restores the controls; after that, each
 * checkbox and radio handler writes its change straight back to the settings file. A static
 * FileSystemWatcher covers the folder stored under "attachment_path". Each new path starts a
 * one-shot timer that waits until the folder size settles, then shows a balloon tip and refreshes
 * the tray icon. Start_Versandbox stops watching, runs the preparation and send dialogs, empties
 * folders and restarts the watcher. The status images' URIs double as readiness flags for the
 * Start button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldeFen;
using System.IO;

namespace VeldeFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shown in window titles and the tray tooltip, and written to settings on every load; a
        /// failed licence import appends a suffix that later tooltips also show.
        /// </summary>
        private string version = "1.1.6";
        /// <summary>
        /// All settings paths below are formed by plain concatenation onto this base directory, so
        /// they need it to end with a path separator.
        /// </summary>
        private string work_dir = Thread.GetDomain().BaseDirectory;
        private string XMLFileSettings = Thread.GetDomain().BaseDirectory + @"settings\settings.xml";
        private string XMLFileContacts = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";
        private string licencefile = Thread.GetDomain().BaseDirectory + @"settings\lizenz.lic";
        /// <summary>
        /// Set only by the licence checks; it decides whether MAPI mode may be chosen, both on load
        /// and in radioButton_MAPI_Checked.
        /// </summary>
        private bool licensed = false;
        /// <summary>
        /// Becomes true only when the licence dialog returns "Gesperrt".
        /// </summary>
        private bool lizenz_gesperrt;
        private string warning_mb = "";
        /// <summary>
        /// Scratch holder that Window_Loaded reuses for each settings read in turn.
        /// </summary>
        private string XMLValue = "";
        /// <summary>
        /// Settings are read and written by section and key; Window_Loaded treats an empty string
        /// or "fehler" from GetValue as "no attachment path stored".
        /// </summary>
        private ClassMSMSettings MSMConfig = new ClassMSMSettings(Thread.GetDomain().BaseDirectory + @"settings\settings.xml");
        /// <summary>
        /// Emptied after every run of the send workflow in Start_Versandbox.
        /// </summary>
        string TEMP_dir = System.Threading.Thread.GetDomain().BaseDirectory + @"temp\";
        ClassLogFile Log = new ClassLogFile();
        /// <summary>
        /// Created with the window, shown in the constructor, and hidden and disposed in
        /// Konfiguration_Closing so that no icon is left behind.
        /// </summary>
        private System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon();
        private System.Windows.Forms.ContextMenu ContextMenu_Icon = new System.Windows.Forms.ContextMenu();
        /// <summary>
        /// Attached to the tray icon as its right-click menu; the items below are added to it in
        /// display order.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ContexMenu = new System.Windows.Forms.ContextMenuStrip();
        /// <summary>
        /// Start_Versandbox disables this entry while its dialogs are open, and the mouse-move
        /// status check turns it on or off with the Start button.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem versandbox = new System.Windows.Forms.ToolStripMenuItem("inbox") { Image = Properties.Resources.versandbox.ToBitmap() };
        private System.Windows.Forms.ToolStripMenuItem beenden = new System.Windows.Forms.ToolStripMenuItem("beenden") { Image = Properties.Resources.exit.ToBitmap() };
        private System.Windows.Forms.ToolStripMenuItem konfiguration = new System.Windows.Forms.ToolStripMenuItem("konfiguration") { Image = Properties.Resources.optionen.ToBitmap() };
        private System.Windows.Forms.ToolStripMenuItem lizenzinfo = new System.Windows.Forms.ToolStripMenuItem("lizenzinfo") { Image = Properties.Resources.lizenzinfo.ToBitmap() };
        private System.Windows.Forms.ToolStripMenuItem sendebericht = new System.Windows.Forms.ToolStripMenuItem("sendebericht") { Image = Properties.Resources.sendebericht.ToBitmap() };
        private System.Windows.Forms.ToolStripMenuItem benutzerhandbuch = new System.Windows.Forms.ToolStripMenuItem("benutzerhandbuch") { Image = Properties.Resources.help.ToBitmap() };

        bool fertig = false;
        bool abbruch_verbindung = false;

        /// <summary>
        /// Sets the German item texts, fills the tray menu and wires all tray events. A
        /// double-click on the icon and a click on a balloon tip both open the send box, just as
        /// the "Versandbox" entry does.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //Language=de-de
            this.beenden.Text = "Beenden";
            this.sendebericht.Text = "Sendebericht";
            this.lizenzinfo.Text = "Lizenzinformationen";
            this.versandbox.Text = "Versandbox";
            this.konfiguration.Text = "Control-Center";
            this.benutzerhandbuch.Text = "Benutzerhandbuch";

            ContexMenu.Items.Add(versandbox);
            this.ContexMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            ContexMenu.Items.Add(benutzerhandbuch);
            ContexMenu.Items.Add(konfiguration);
            ContexMenu.Items.Add(lizenzinfo);
            ContexMenu.Items.Add(sendebericht);
            this.ContexMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            ContexMenu.Items.Add(beenden);
            ni.ContextMenuStrip = ContexMenu;
            // The silver lock marks an empty folder; Check_Versandboxinhalt_Set_Icon switches to
            // the yellow lock as soon as the folder holds anything.
            ni.Icon = Properties.Resources.lock_silver;
            ni.Visible = true;
            konfiguration.Click += new EventHandler(konfiguration_Click);
            beenden.Click += new EventHandler(beenden_Click);
            versandbox.Click += new EventHandler(send_Click);
            sendebericht.Click += new EventHandler(sendebericht_Click);
            lizenzinfo.Click += new EventHandler(lizenzinfo_Click);
            // Start_Versandbox removes this handler and the balloon handler while it runs, then
            // adds them back, so the same delegates must be used in both places.
            ni.DoubleClick += new EventHandler(send_Click);
            ni.BalloonTipClicked += new EventHandler(ni_BalloonTipClicked);
            benutzerhandbuch.Click += new EventHandler(benutzerhandbuch_Click);

        }


        /// <summary>
        /// Runs the start-up sequence in this order: licence check, icon refresh, then restoring
        /// every option from settings.xml. If settings.xml is missing, a default file is written
        /// and the application quits.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The current version is written back on every start, so the settings always hold the
            // running version.
            MSMConfig.SetValue("app_params", "version", version);
            if (System.IO.File.Exists(licencefile))
            {
                // The magnifier images mark "being checked" until the licence dialog has answered.
                image_lizenz.Source = new BitmapImage(new Uri("/Images/lupe_32.png", UriKind.Relative));
                image_verzeichnis.Source = new BitmapImage(new Uri("/Images/lupe_32.png", UriKind.Relative));
                image_emailparams.Source = new BitmapImage(new Uri("/Images/lupe_32.png", UriKind.Relative));

                // ShowDialog blocks until the check window closes; its lizenz string picks the
                // branch: "update", "true", "Gesperrt" or anything else, which means demo.
                Window_License_Check licence = new Window_License_Check();
                lizenz_gesperrt = false;
                licence.ShowDialog();
                string result = licence.lizenz;

                // "update" counts as licensed, the same as "true", and additionally shows the
                // update button.
                if (result == "update")
                {

                    Log.EintragEreignis("Onlineupdate verfügbar.");
                    Button_Update.Visibility = Visibility.Visible;
                    image_lizenz.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                    this.Konfiguration.Title = "atCrypt Version " + version;
                    Log.StartStringVoll();
                    licensed = true;
                    this.Button_Supportanfrage.IsEnabled = true;
                }

                else if (result == "true")
                {
                    image_lizenz.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                    this.Konfiguration.Title = "atCrypt Version " + version;
                    Log.StartStringVoll();
                    licensed = true;
                    this.Button_Supportanfrage.IsEnabled = true;

                }

                else if (result == "Gesperrt")
                {
                    this.Konfiguration.Title = "atCrypt Version " + version + " - Demo";
                    image_lizenz.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                    this.Button_Lizenz_anzeigen.IsEnabled = false;
                    this.lizenzinfo.Enabled = false;
                    Log.StartStringDemo();
                    licensed = false;
                    this.Button_Supportanfrage.IsEnabled = true;
                    lizenz_gesperrt = true;
                    this.label_lizenz_gesperrt.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Konfiguration.Title = "atCrypt Version " + version + " - Demo";
                    image_lizenz.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                    this.Button_Lizenz_anzeigen.IsEnabled = false;
                    this.lizenzinfo.Enabled = false;
                    Log.StartStringDemo();
                    licensed = false;
                    this.Button_Supportanfrage.IsEnabled = false;
                }
            }
            else
            {
                // Without a licence file the app runs as demo; the support button keeps whatever
                // state the XAML gives it.
                this.Konfiguration.Title = "atCrypt Version " + version + " - Demo";
                image_lizenz.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                this.Button_Lizenz_anzeigen.IsEnabled = false;
                this.lizenzinfo.Enabled = false;
                Log.StartStringDemo();
                licensed = false;
            }
            Log.Clear();
            // The result is kept for the minimized-start prompt further down; the call also sets
            // the tray icon and tooltip.
            bool inhalt_in_versandbox = Check_Versandboxinhalt_Set_Icon();

            if (System.IO.File.Exists(XMLFileSettings))
            {

                XMLValue = MSMConfig.GetValue("app_params", "attachment_path");
                // A stored, usable path is shown when its folder exists, or once the folder has
                // been created. If creation fails, Start and the desktop link are blocked until
                // the user picks another place.
                if (XMLValue != "" & XMLValue != "fehler")
                {
                    if (System.IO.Directory.Exists(XMLValue))
                    {
                        // Assigning the text box runs textBox_Anhang_TextChanged, which checks the
                        // folder and updates the Start button and the status image.
                        this.textBox_Anhang.Text = MSMConfig.GetValue("app_params", "attachment_path");
                    }

                    else
                    {

                        try
                        {
                            System.IO.Directory.CreateDirectory(XMLValue);
                            this.textBox_Anhang.Text = MSMConfig.GetValue("app_params", "attachment_path");
                        }
                        catch (Exception ex)
                        {
                            Log.EintragFehler("Versandboxverzeichnis konnte im Dateisystem nicht erstellt werden. Ursache: " + ex.Message);
                            image_verzeichnis.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                            this.CheckBox_Desktoplink.IsChecked = false;
                            this.CheckBox_Desktoplink.IsEnabled = false;
                            this.button_Start.IsEnabled = false;
                            this.textBox_Anhang.Background=Brushes.Bisque;
                            this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                            this.label_Warnung_Versandboxleer.Content = "Bitte einen Ort für die Versandbox auswählen";
                        }
                    }
                }
                else
                {
                    // With no path stored, the default is a folder under the program directory,
                    // and the desktop link is switched on for it.
                    MSMConfig.SetValue("app_params", "attachment_path", (work_dir + "atCrypt Versandbox"));
                    MSMConfig.SetValue("app_params", "desktoplink", "true");
                    this.textBox_Anhang.Text = MSMConfig.GetValue("app_params", "attachment_path");
                }

                XMLValue = MSMConfig.GetValue("app_params", "desktoplink");
                // The desktop shortcut is recreated on each start, but only when a path survived
                // validation and is shown in the box.
                if (XMLValue == "true"&this.textBox_Anhang.Text!="")
                {
                    CheckBox_Desktoplink.IsChecked = true;
                    CreateLink();
                }
                else if (XMLValue == "false")
                    CheckBox_Desktoplink.IsChecked = false;



                // Values other than "true" or "false" leave the checkbox and slider as the XAML
                // defines them.
                XMLValue = MSMConfig.GetValue("app_params", "warning");
                if (XMLValue == "true")
                {
                    checkBox_Warnen_Anhanggroesse.IsChecked = true;
                    slider_warnung_mb.IsEnabled = true;
                }

                else if (XMLValue == "false")
                {
                    checkBox_Warnen_Anhanggroesse.IsChecked = false;
                    slider_warnung_mb.IsEnabled = false;
                }



                slider_warnung_mb.Value = Convert.ToDouble(MSMConfig.GetValue("app_params", "warning_mb"));

                XMLValue = MSMConfig.GetValue("app_params", "mailsend");

                // A stored "MAPI" is honoured only with a licence; in demo mode the SMTP button is
                // selected instead.
                if (XMLValue == "SMTP")
                {
                    radioButton_SMTP.IsChecked = true;
                } else if (XMLValue == "MAPI")
                {
                  
                    if (licensed)
                        radioButton_MAPI.IsChecked = true;
                    else

                        radioButton_SMTP.IsChecked = true;
                }

                // For autostart, complex password and minimized, any value other than "true",
                // including a missing one, unchecks the box.
                XMLValue = MSMConfig.GetValue("app_params", "autostart");
                if (XMLValue == "true")
                {
                    CheckBox_Autostart.IsChecked = true;
                }
                else
                {
                    CheckBox_Autostart.IsChecked = false;
                }

                XMLValue = MSMConfig.GetValue("app_params", "password_komplex");
                if (XMLValue == "true")
                {
                    CheckBox_Komplex_Passwort.IsChecked = true;
                }
                else
                {
                    CheckBox_Komplex_Passwort.IsChecked = false;
                }


                XMLValue = MSMConfig.GetValue("app_params", "minimized");
                if (XMLValue == "true")
                {
                    CheckBox_Minimiert.IsChecked = true;
                }
                else
                {
                    CheckBox_Minimiert.IsChecked = false;
                }

                XMLValue = MSMConfig.GetValue("app_params", "minimized");
                // On a minimized start the window stays hidden; if the folder already has content
                // the user can open the send box at once, otherwise watching starts.
                if (XMLValue == "true")
                {
                    this.Visibility = Visibility.Hidden;
                    if (inhalt_in_versandbox)
                    {
                        
                        Log.EintragEreignis("Startformular -> Inhalt beim starten von atCrypt im Verzeichnis \"" + MSMConfig.GetValue("app_params", "attachment_path") + "\" endeckt.");
                        MessageBoxResult result = System.Windows.MessageBox.Show("Ihre Versandbox ist nicht leer!" + "\n\nSoll die Versandbox jetzt geöffnet werden?", "Überwachtes Verzeichniss nicht leer", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            Start_Versandbox();
                        }
                        else
                            StartFileSystemWatcher();
                                
                    }
                    else
                        StartFileSystemWatcher();
                }

            }
            else
            {
                // The app cannot run without settings, so a default file is created and the
                // application shuts down; the next start then finds the file.
                System.Windows.MessageBox.Show("Achtung!" + "\n\nDie Konfigurationsdatei settings.xml wurde nicht gefunden!" + "\n\nEine neue Konfigurationsdatei wird jetzt erstellt und atCrypt wird beendet." + "\n\nBitte atCrypt erneut starten.", "Konfigurationsdatei nicht gefunden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                ClassMSMSettings.CreateFile(XMLFileSettings);

                System.Windows.Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// The size warning is stored at once, and the slider that sets its threshold is usable
        /// only while the warning is on.
        /// </summary>
        private void checkBox_Warnen_Anhanggroesse_Checked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "warning", "true");
            slider_warnung_mb.IsEnabled = true;
        }

        private void checkBox_Warnen_Anhanggroesse_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "warning", "false");
            slider_warnung_mb.IsEnabled = false;
        }

        /// <summary>
        /// Stores SMTP mode and unlocks the mail-parameter and contact buttons. Start and autostart
        /// become available only if a previous SMTP test stored "SMTP_test_ok" = "true" (see
        /// emailparameter_OnChangeStatusMail).
        /// </summary>
        private void radioButton_SMTP_Checked(object sender, RoutedEventArgs e)
        {

            MSMConfig.SetValue("app_params", "mailsend", "SMTP");
            button_Emailparameter_setzten.IsEnabled = true;
            button_kontaktliste.IsEnabled = true;
            checkBox_Warnen_Anhanggroesse.IsEnabled = true;
            if (MSMConfig.GetValue("mail_params", "SMTP_test_ok") == "true")
            {
                image_emailparams.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                this.button_Start.IsEnabled = true;
                this.CheckBox_Autostart.IsEnabled = true;
            }
            else
            {
                image_emailparams.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                this.button_Start.IsEnabled = false;
                this.CheckBox_Autostart.IsEnabled = false;
            }

        }


        /// <summary>
        /// MAPI mode needs no SMTP test, so with a licence the mail status turns ok and Start is
        /// enabled; the size warning is switched off and locked in this mode.
        /// </summary>
        private void radioButton_MAPI_Checked(object sender, RoutedEventArgs e)
        {
            if (licensed)
            {
                MSMConfig.SetValue("app_params", "mailsend", "MAPI");
                image_emailparams.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                button_Emailparameter_setzten.IsEnabled = false;
                checkBox_Warnen_Anhanggroesse.IsChecked = false;
                checkBox_Warnen_Anhanggroesse.IsEnabled = false;
                this.button_Start.IsEnabled = true;
                this.CheckBox_Autostart.IsEnabled = true;
            }

            else
            {
                // In demo mode the choice is undone by selecting SMTP again, which runs
                // radioButton_SMTP_Checked.
                System.Windows.MessageBox.Show("Diese Option ist in der Demoversion nicht verfügbar." + "\n\nBitte Lizensieren Sie den atCrypt um den vollen Funktionsumfang nutzen zu können.", "atCrypt Version Demoversion!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                radioButton_SMTP.IsChecked = true;
            }

        }

        /// <summary>
        /// Validates a folder path from typing, the folder dialog or Window_Loaded. Empty text, a
        /// network drive, a UNC path, a missing folder or any exception blocks Start and clears the
        /// box. Clearing the text raises this handler again, and that second pass lands in the
        /// empty-text branch. A valid local folder is saved, re-linked on the desktop and checked
        /// for content.
        /// </summary>
        private void textBox_Anhang_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (textBox_Anhang.Text != "" & textBox_Anhang.Text != null)
                {
                    System.IO.DirectoryInfo dir = new DirectoryInfo(textBox_Anhang.Text);
                    // DriveInfo accepts only drive-letter roots; a UNC root such as \\server\share
                    // makes it throw, so such paths end in the catch block.
                    System.IO.DriveInfo d = new System.IO.DriveInfo(dir.Root.ToString());
                        // Example: "D:\Box" on a local disk passes, while "Z:\Box" on a mapped
                        // network drive fails the DriveType test.
                        if (d.DriveType != DriveType.Network & !textBox_Anhang.Text.StartsWith(@"\\"))
                        {
                            if (System.IO.Directory.Exists(textBox_Anhang.Text))
                            {
                                // The path is saved before CreateLink runs, because CreateLink
                                // reads its target from the settings and not from the text box.
                                MSMConfig.SetValue("app_params", "attachment_path", (textBox_Anhang.Text));
                                if (CheckBox_Desktoplink.IsChecked == true)
                                    CreateLink();
                                this.button_Verzeichnis_open.IsEnabled = true;
                                this.button_Start.IsEnabled = true;
                                this.CheckBox_Autostart.IsEnabled = true;
                                this.CheckBox_Desktoplink.IsEnabled = true;
                                image_verzeichnis.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                                textBox_Anhang.Background = Brushes.White;
                                bool inhalt_in_versandbox = Check_Versandboxinhalt_Set_Icon();
                                if (inhalt_in_versandbox)
                                {
                                    this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                                    // The warning points out that whatever is already in this
                                    // folder will later be deleted by the send workflow.
                                    this.label_Warnung_Versandboxleer.Content = "Verzeichnis nicht leer! Inhalte in diesem Verzeichnis werden automatisch gelöscht!!!";
                                }
                                else
                                    this.label_Warnung_Versandboxleer.Visibility = Visibility.Hidden;

                            }

                            else
                            {
                                image_verzeichnis.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                                button_Start.IsEnabled = false;
                                CheckBox_Autostart.IsEnabled = false;
                                textBox_Anhang.Background = Brushes.Bisque;
                                this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                                this.label_Warnung_Versandboxleer.Content = "Verzeichnis existiert nicht!";
                                // Clearing the text re-enters this handler, which then repeats the
                                // warning state for an empty box.
                                textBox_Anhang.Text = "";
                                this.CheckBox_Desktoplink.IsChecked = false;
                                this.button_Verzeichnis_open.IsEnabled = false;


                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Achtung!" + "\n\nBitte einen lokalen Ordner auf diesem Computer auswählen!" +
                                "\nNetzlaufwerke können nicht als Speicherorte" +
                                "\nfür die Versandbox verwendet werden.", "keine lokale Festplatte", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            image_verzeichnis.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                            button_Start.IsEnabled = false;
                            CheckBox_Autostart.IsEnabled = false;
                            textBox_Anhang.Background = Brushes.Bisque;
                            this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                            this.label_Warnung_Versandboxleer.Content = "Netzlaufwerke nicht zulässig!";
                            textBox_Anhang.Text = "";
                            this.CheckBox_Desktoplink.IsChecked = false;
                            this.button_Verzeichnis_open.IsEnabled = false;
                        }
                }
                else
                {
                    image_verzeichnis.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                    button_Start.IsEnabled = false;
                    CheckBox_Autostart.IsEnabled = false;
                    textBox_Anhang.Background = Brushes.Bisque;
                    this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                    this.label_Warnung_Versandboxleer.Content = "Verzeichnis existiert nicht!";
                    textBox_Anhang.Text = "";
                    this.CheckBox_Desktoplink.IsChecked = false;
                    this.button_Verzeichnis_open.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception, e.g. from DriveInfo on a UNC path or from an invalid path string,
                // leaves the same blocked state as the other failure branches.
                System.Windows.MessageBox.Show("Ein Fehler bei der Auswahl des Speicherortes" +
                    "\nfür die Versandbox ist aufgetreten!" +
                    "\n\nBitte Beachten:" +
                    "\nEin verbundenes Netzlaufwerk oder eine Netzwerkadresse kann als Speicherort" +
                    "\nfür die Versandbox nicht verwendet werden." +
                    "\n\nBitte einen anderen Speicherort auswählen!", "Fehler bei Auswahl des Speicherortes", MessageBoxButton.OK, MessageBoxImage.Hand);
                Log.EintragFehler("Speicherort für die Versandbox konnte nicht ausgewählt werden. Ursache: " + ex.Message);
                image_verzeichnis.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                button_Start.IsEnabled = false;
                CheckBox_Autostart.IsEnabled = false;
                textBox_Anhang.Background = Brushes.Bisque;
                this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                this.label_Warnung_Versandboxleer.Content = "Verzeichnis existiert nicht!";
                textBox_Anhang.Text = "";
                this.CheckBox_Desktoplink.IsChecked = false;
                this.button_Verzeichnis_open.IsEnabled = false;
            }
        }


        private void checkBox_Vezeichnis_leeren_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is stored as soon as the box is ticked; the unchecked handler stores
            // "false".
            MSMConfig.SetValue("app_params", "attachment_path_clear", "true");
            string Verzeichnis;
            if (textBox_Anhang.Text == "")
            {
                Verzeichnis = "Achtung, bei aktueller Einstellung wird der gesamte Ihnalt im\n" + " Anhangverzeichnis\nnach dem Versand der Mail gelöscht!";
            }
            else
            {
                Verzeichnis = "Achtung, bei aktueller Einstellung wird der gesamte Ihnalt im Verzeichnis\n" + textBox_Anhang.Text + "\nnach dem Versand der Mail gelöscht!";

            }
        }

        private void checkBox_Vezeichnis_leeren_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "attachment_path_clear", "false");
        }


        /// <summary>
        /// These paired handlers store "true" or "false" in app_params at the moment of the change;
        /// there is no separate save step for them.
        /// </summary>
        private void checkBox_Passwort_Versenden_Checked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "send_pwd", "true");
        }

        private void checkBox_Passwort_Versenden_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "send_pwd", "false");
        }

        private void checkBox_Emailkopie_An_Absender_Checked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "send_copy", "true");
        }

        private void checkBox_Emailkopie_An_Absender_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "send_copy", "false");
        }



        /// <summary>
        /// Readiness is derived from the two status images. If either shows the warning image,
        /// Start, autostart and the tray entry are disabled; only two ok images enable them. Any
        /// other mix, e.g. ok plus the magnifier, leaves them as they are. The folder-content label
        /// is refreshed in the same pass.
        /// </summary>
        private void Konfiguration_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The images were built from relative URIs, and UriSource.ToString() returns the
            // original text, so plain string comparison with "/Images/ok.png" works.
            string image_verzeichnis_uri = (image_verzeichnis.Source as BitmapImage).UriSource.ToString();
            string image_emailparams_uri = (image_emailparams.Source as BitmapImage).UriSource.ToString();
            if (image_verzeichnis_uri == "/Images/warnung.png" | image_emailparams_uri == "/Images/warnung.png")
            {
                this.button_Start.IsEnabled = false;
                this.CheckBox_Autostart.IsEnabled = false;
                this.versandbox.Enabled = false;
            }
            else if (image_verzeichnis_uri == "/Images/ok.png" & image_emailparams_uri == "/Images/ok.png")
            {
                this.button_Start.IsEnabled = true;
                this.CheckBox_Autostart.IsEnabled = true;
                this.versandbox.Enabled = true;
            }

            bool inhalt_in_versandbox = Check_Versandboxinhalt_Set_Icon();
            if (inhalt_in_versandbox)
            {
                this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                this.label_Warnung_Versandboxleer.Content = "Verzeichnis nicht leer! Inhalte in diesem Verzeichnis werden automatisch gelöscht!!!";
            }
            else
                this.label_Warnung_Versandboxleer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Same readiness and content check as in Konfiguration_FocusableChanged, but run on every
        /// mouse move over the window, so each move also lists the folder.
        /// </summary>
        private void Konfiguration_MouseMove(object sender, MouseEventArgs e)
        {
            string image_verzeichnis_uri = (image_verzeichnis.Source as BitmapImage).UriSource.ToString();
            string image_emailparams_uri = (image_emailparams.Source as BitmapImage).UriSource.ToString();
            if (image_verzeichnis_uri == "/Images/warnung.png" | image_emailparams_uri == "/Images/warnung.png")
            {
                this.button_Start.IsEnabled = false;
                this.CheckBox_Autostart.IsEnabled = false;
                this.versandbox.Enabled = false;
            }
            else if (image_verzeichnis_uri == "/Images/ok.png" & image_emailparams_uri == "/Images/ok.png")
            {
                this.button_Start.IsEnabled = true;
                this.CheckBox_Autostart.IsEnabled = true;
                this.versandbox.Enabled = true;
            }


            bool inhalt_in_versandbox = Check_Versandboxinhalt_Set_Icon();
            if (inhalt_in_versandbox)
            {
                this.label_Warnung_Versandboxleer.Visibility = Visibility.Visible;
                this.label_Warnung_Versandboxleer.Content = "Verzeichnis nicht leer! Inhalte in diesem Verzeichnis werden automatisch gelöscht!!!";
            }
            else
                this.label_Warnung_Versandboxleer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closing the window ends the whole application: the tray icon and the static watcher are
        /// disposed first, then Shutdown also closes any other windows that are open.
        /// </summary>
        private void Konfiguration_Closing(object sender, CancelEventArgs e)
        {
            
            ni.Visible = false;
            ni.Dispose();
            FSW.Dispose();
            Log.EintragEreignis("Applikation beendet");
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Stores autostart and puts a shortcut to the program's executable in the roaming Start
        /// Menu Startup folder through the WSH COM shortcut object. The setting is stored before
        /// the shortcut is saved, so it reads "true" even when saving fails and only the message
        /// box follows.
        /// </summary>
        private void CheckBox_Autostart_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox_Minimiert.IsEnabled = true;
            MSMConfig.SetValue("app_params", "autostart", "true");
            string startup_ordner = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\Startup\";
            string targetPath = work_dir + "atCrypt.exe";
            string linkName = "atCrypt";

            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = wsh.CreateShortcut(
                    startup_ordner + linkName + ".lnk")
                    as IWshRuntimeLibrary.IWshShortcut;
            shortcut.TargetPath = targetPath;
            try
            {
                shortcut.Save();
            }
            catch
            {
                System.Windows.MessageBox.Show("Fehler beim erstellen der Verknüpfung im Autostart Ordner aufgetreten!" + "\nBitte die Zurgiffsberechtigungen für das Verzeicheniss:" + "\n\n- " + startup_ordner + "\nüberprüfen!", "Fehler beim Erstellen der Autostart - Verknüpfung!", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
        }
        /// <summary>
        /// Turning autostart off also turns off and locks the minimized option, since that option
        /// is only offered together with autostart. File.Delete raises no error when the shortcut
        /// is already gone.
        /// </summary>
        private void CheckBox_Autostart_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox_Minimiert.IsEnabled = false;
            CheckBox_Minimiert.IsChecked = false;
            MSMConfig.SetValue("app_params", "autostart", "false");
            MSMConfig.SetValue("app_params", "minimized", "false");
            string startup_ordner = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\Startup\";
            try
            {
                File.Delete(startup_ordner + "atCrypt.lnk");
            }
            catch
            {
                System.Windows.MessageBox.Show("Fehler beim Löschen der Verknüpfung im Autostart Ordner aufgetreten!" + "\nBitte die Zurgiffsberechtigungen für das Verzeicheniss:" + "\n\n- " + startup_ordner + "\nüberprüfen!", "Fehler beim Löschen der Autostart - Verknüpfung!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void CheckBox_Komplex_Passwort_Checked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "password_komplex", "true");
        }

        private void CheckBox_Komplex_Passwort_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "password_komplex", "false");
        }

        private void CheckBox_Minimiert_Checked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "minimized", "true");
        }

        private void CheckBox_Minimiert_Unchecked(object sender, RoutedEventArgs e)
        {
            MSMConfig.SetValue("app_params", "minimized", "false");
        }

        /// <summary>
        /// The status handler is attached before ShowDialog, so every test result the dialog
        /// reports while open reaches emailparameter_OnChangeStatusMail.
        /// </summary>
        private void button_Emailparameter_setzten_Click(object sender, RoutedEventArgs e)
        {
            mailparams emailparameter = new mailparams();
            emailparameter.OnChangeStatusMail += new mailparams.ChangeStatusMail(emailparameter_OnChangeStatusMail);
            emailparameter.ShowDialog();



        }

        /// <summary>
        /// Only the exact string "ok" marks the SMTP test as passed; any other value stores
        /// "false", which keeps Start disabled in SMTP mode.
        /// </summary>
        private void emailparameter_OnChangeStatusMail(string wert)
        {
            if (wert == "ok")
            {
                image_emailparams.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                MSMConfig.SetValue("mail_params", "SMTP_test_ok", "true");
            }
            else
            {
                image_emailparams.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                MSMConfig.SetValue("mail_params", "SMTP_test_ok", "false");
            }

        }
        /// <summary>
        /// Confirms, then closes the window, which runs Konfiguration_Closing and shuts the
        /// application down.
        /// </summary>
        private void button_Ende_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("atCrypt wird jetzt beendet und es findet" + "\nkeine weitere Überwachung der Versandbox statt." + "\n\natCrypt beenden?", "atCrypt beenden?", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Any error from the folder dialog is swallowed, and the stored path stays unchanged.
        /// </summary>
        private void button_Verzeichnis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = fb.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // textBox_Anhang_TextChanged checks the folder and empties the box if it is refused.
                    textBox_Anhang.Text = fb.SelectedPath;
                    // The text is read back after the assignment, so the path is saved only if the
                    // validation kept it.
                    if (textBox_Anhang.Text != "") MSMConfig.SetValue("app_params", "attachment_path", fb.SelectedPath);
                }
            }
            catch { }

            
        }


        private void button_Speichern_Click(object sender, RoutedEventArgs e)
        {



        }

        /// <summary>
        /// Lets the window be dragged by clicking anywhere on it.
        /// </summary>
        private void Konfiguration_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        /// <summary>
        /// The threshold is saved only when the pointer leaves the slider and is rounded first;
        /// Math.Round rounds halves to even, so 12.6 is stored as "13" and 12.5 as "12".
        /// </summary>
        private void slider_warnung_mb_MouseLeave(object sender, MouseEventArgs e)
        {
            MSMConfig.SetValue("app_params", "warning_mb", Math.Round(this.slider_warnung_mb.Value).ToString());
        }

        /// <summary>
        /// Replaces the licence file with the chosen one and runs the check window again. Only the
        /// answer "true" counts as licensed here; every other answer switches to demo mode. Errors
        /// while copying or checking are only logged.
        /// </summary>
        private void Button_Lizenz_einlesen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension
                dlg.Filter = "MSM Lizenzdateien (.lic)|*.lic";
                dlg.FileName = "lizenz";
                dlg.DefaultExt = ".lic";

                // Display OpenFileDialog by calling ShowDialog method
                Nullable<bool> result2 = dlg.ShowDialog();

                // Replace the licence file with the selected one and check it
                if (result2 == true)
                {
                    // File.Delete raises no error when no licence file exists yet, so a first
                    // import works the same way as a replacement.
                    System.IO.File.Delete(licencefile);
                    string filename = dlg.FileName;
                    System.IO.File.Copy(dlg.FileName, licencefile);


                    if (System.IO.File.Exists(licencefile))
                    {
                        image_lizenz.Source = new BitmapImage(new Uri("/Images/lupe_32.png", UriKind.Relative));

                        Window_License_Check license = new Window_License_Check();
                        license.ShowDialog();
                        string result = license.lizenz;
                        if (result == "true")
                        {
                            image_lizenz.Source = new BitmapImage(new Uri("/Images/ok.png", UriKind.Relative));
                            this.Konfiguration.Title = "atCrypt Version " + version;
                            Log.EintragEreignis("atCrypt Lizenzdatei erfolgreich eingelesen");
                            this.Button_Lizenz_anzeigen.IsEnabled = true;
                            licensed = true;
                        }
                        else
                        {
                            // The suffix is stored in version itself, so the tray tooltip built by
                            // Check_Versandboxinhalt_Set_Icon shows it as well.
                            version = version + " - Demoversion";
                            this.Konfiguration.Title = "atCrypt Version " + version;
                            image_lizenz.Source = new BitmapImage(new Uri("/Images/warnung.png", UriKind.Relative));
                            this.Button_Lizenz_anzeigen.IsEnabled = false;
                            this.lizenzinfo.Enabled = false;
                            Log.EintragFehler("atCrypt Lizenzdatei konnte nicht verifiziert werden! Evtl. Lizenzdatei auf Lizenzserver nicht freigeschaltet.");
                            licensed = false;
                        }


                    }
                }

            }
            catch (Exception ex)
            {
                Log.EintragFehler("Lizenzdatei konnte nicht eingelesen werden. Grund: " + ex.Message);
            }
        }

        /// <summary>
        /// Opened modelessly, so the main window stays usable.
        /// </summary>
        private void Button_Lizenz_anzeigen_Click(object sender, RoutedEventArgs e)
        {
            Lizenz_Anzeigen Lizenz = new Lizenz_Anzeigen();
            Lizenz.Show();
        }

        private void Button_Sendeprotokoll_Click(object sender, RoutedEventArgs e)
        {
            Window_Sendebericht Sendebericht = new Window_Sendebericht();
            Sendebericht.Show();

        }

        /// <summary>
        /// ShowDialog blocks, so mailto is set only after the contact list has closed.
        /// </summary>
        private void button_kontaktliste_Click(object sender, RoutedEventArgs e)
        {


            Kontakte_Liste Kontakte = new Kontakte_Liste();
            Kontakte.ShowDialog();
            Kontakte.mailto=false;
        }


        /// <summary>
        /// The tray entry for the send box runs the same workflow as a balloon click or a
        /// double-click.
        /// </summary>
        private void send_Click(object sender, EventArgs e)
        {
            Start_Versandbox();
        }
        private void lizenzinfo_Click(object sender, EventArgs e)
        {
            Lizenz_Anzeigen Lizenz = new Lizenz_Anzeigen();
            Lizenz.Show();
        }
        private void sendebericht_Click(object sender, EventArgs e)
        {
            Window_Sendebericht Sendebericht = new Window_Sendebericht();
            Sendebericht.Show();
        }

        private void beenden_Click(object sender, EventArgs e)
        {


            MessageBoxResult result = System.Windows.MessageBox.Show("atCrypt wird jetzt beendet und es findet" + "\nkeine weitere Überwachung der Versandbox statt." + "\n\natCrypt beenden?", "atCrypt beenden?", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }
        /// <summary>
        /// The watcher is paused while the settings window is visible; button_Start_Click restarts
        /// it when the window is hidden again.
        /// </summary>
        private void konfiguration_Click(object sender, EventArgs e)
        {
            StopFileSystemWatcher();
            
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the online manual through the shell's default handler for the address; a failure
        /// is only logged.
        /// </summary>
        private void benutzerhandbuch_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://product-site.example/benutzerhandbuch.html");
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Benutzerhandbuch online konnte nicht geöffnet werden. Ursache: " + ex.Message);
            }
        }

        /// <summary>
        /// Hides the settings window and starts monitoring. If the folder already holds content,
        /// the user can process it at once instead; choosing that restarts watching when
        /// Start_Versandbox finishes.
        /// </summary>
        private void button_Start_Click(object sender, RoutedEventArgs e)
        {

            bool inhalt_in_versandbox = Check_Versandboxinhalt_Set_Icon();
            this.Visibility = Visibility.Hidden;
            if (inhalt_in_versandbox)
            {
                Log.EintragEreignis("Inhalt beim starten von atCrypt im Verzeichnis \"" + MSMConfig.GetValue("app_params", "attachment_path") + "\" endeckt.");
                MessageBoxResult result = System.Windows.MessageBox.Show("Ihre Versandbox ist nicht leer!" + "\n\nSoll die Versandbox jetzt geöffnet werden?", "Überwachtes Verzeichniss nicht leer", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    Start_Versandbox();
                }
                else
                    StartFileSystemWatcher();

            }
            else
                StartFileSystemWatcher();
            
        }
        /// <summary>
        /// Static, so every instance shares it. Start and stop only toggle EnableRaisingEvents; the
        /// Created handler is attached in StartFileSystemWatcher.
        /// </summary>
        private static FileSystemWatcher FSW = new FileSystemWatcher();
        
        /// <summary>
        /// Milliseconds between a new path appearing and the first size check.
        /// </summary>
        private static double bufferDelay = 1500;
        


        /// <summary>
        /// Runs on a thread-pool thread for each new file or folder, subfolders included. A path
        /// already waiting in changedList is ignored, so repeated events for one path produce one
        /// check. Each distinct path gets its own one-shot timer and, in the end, its own balloon
        /// tip.
        /// </summary>
        private void FSW_Created(object sender, FileSystemEventArgs e)
        {
            string fullPath = e.FullPath;
            lock(changedList)
            {
                if (changedList.Contains(fullPath)) return;
                changedList.Add(fullPath);
            }
            

            // AutoReset = false makes the timer fire once, 1.5 s after the event.
            System.Timers.Timer bufferTimer = new System.Timers.Timer(bufferDelay) { AutoReset = false };
            bufferTimer.Elapsed += new System.Timers.ElapsedEventHandler((elapsedSender, elapsedArgs) =>
            {
                // Waits until the folder size stops changing. Example: 10 MB, and 25 MB one second
                // later, means a copy is still running, so the loop measures again with 5 s
                // between readings until two readings match. The earliest notice comes 2.5 s after
                // the event.
                long folderSize = DirectorySize.GetDirectorySize(MSMConfig.GetValue("app_params", "attachment_path"), true);
                Thread.Sleep(1000);
                long folderSizeAfterWait = DirectorySize.GetDirectorySize(MSMConfig.GetValue("app_params", "attachment_path"), true);
                while(!(folderSize == folderSizeAfterWait))
                {
                    folderSize = DirectorySize.GetDirectorySize(MSMConfig.GetValue("app_params", "attachment_path"), true);
                    Thread.Sleep(5000);
                    folderSizeAfterWait = DirectorySize.GetDirectorySize(MSMConfig.GetValue("app_params", "attachment_path"), true);
    
                }
                ni.ShowBalloonTip(1, "atCrypt", "Neue Inhalte in der Versandbox.", System.Windows.Forms.ToolTipIcon.None); 
                
                Check_Versandboxinhalt_Set_Icon();

                // The path is released only after the notice, so events for it during the wait are
                // dropped.
                lock (changedList)
                {
                    changedList.Remove(fullPath);
                }
            });
            bufferTimer.Start();
        }

        private void ni_BalloonTipClicked(object sender, EventArgs e)
        {
            Start_Versandbox();
        }

        /// <summary>
        /// Runs the send workflow. Tray entries and click handlers are disabled and the watcher
        /// stopped so the workflow cannot start twice and its own file changes raise no events.
        /// After "Senden" and a send result of "OK", both the temp folder and the watched folder
        /// are emptied; otherwise only temp is. "Exit" shuts the application down. Watching resumes
        /// at the end, even after an error.
        /// </summary>
        public void Start_Versandbox()
        {
            versandbox.Enabled = false;
            // Removing a new delegate instance works because delegates compare equal when target
            // and method match.
            ni.DoubleClick -= new EventHandler(send_Click);
            ni.BalloonTipClicked -= new EventHandler(ni_BalloonTipClicked);
            konfiguration.Enabled = false;
            StopFileSystemWatcher();
            try
            {
                Versandvorbereitung dlg = new Versandvorbereitung();
                dlg.ShowDialog();
                string param = dlg.OutputParam;
                bool Window_Versandbox_closed = dlg.VersandBoxClosed;
                if (param == "Senden")
                {
                   
                    Window3 window = new Window3();
                    window.ShowDialog();
                    string ergebnis = window.OutputParam;
                    if (ergebnis != "OK")
                    {
                        Thread.Sleep(2000);
                        ClassOrdnerLeeren.leere(TEMP_dir);
                    }
                    else
                    {
                        Thread.Sleep(2000);
                        ClassOrdnerLeeren.leere(TEMP_dir);
                        ClassOrdnerLeeren.leere(MSMConfig.GetValue("app_params", "attachment_path"));
                    }
                }
                else if (param == "Exit")
                {
                    System.Windows.Application.Current.Shutdown();
                }

                // If the preparation window reports it was not closed, tray entries and click
                // handlers stay disabled.
                if (Window_Versandbox_closed)
                {
                    versandbox.Enabled = true;
                    ni.DoubleClick += new EventHandler(send_Click);
                    ni.BalloonTipClicked += new EventHandler(ni_BalloonTipClicked);
                    konfiguration.Enabled = true;
                    
                }
                // Temp is emptied again on every path through the try block, then the icon is
                // refreshed to match what is left.
                ClassOrdnerLeeren.leere(TEMP_dir);
                Check_Versandboxinhalt_Set_Icon();
            }
            catch (Exception ex)
            {
                // Restores the tray entries only if they are still disabled, so an error after the
                // re-enable step does not subscribe the handlers twice.
                if (!versandbox.Enabled)
                {
                    versandbox.Enabled = true;
                    ni.DoubleClick += new EventHandler(send_Click);
                    ni.BalloonTipClicked += new EventHandler(ni_BalloonTipClicked);
                    konfiguration.Enabled = true;
                }
                Log.EintragFehler("Versandbox konnte nicht aufgerufen werden. Ursache: " + ex.Message);
                System.Windows.MessageBox.Show("Interner Fehler in atCrypt aufgetreten!" + "\nBitte die atCrypt.log Datei auf Fehler überprüfen und ggf. die Anwendung neu installieren." + "\n\nDetails: " + ex.Message, "atCrypt - Interner Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            StartFileSystemWatcher();
            
        }
        /// <summary>
        /// Counts only top-level files and folders of the stored path: one or more of either means
        /// content, a yellow icon and true. A missing or unreadable path throws; that is logged and
        /// returns false, and the icon stays as it was.
        /// </summary>
        private bool Check_Versandboxinhalt_Set_Icon()
        {
            try
            {
                int AnzahlDateien = System.IO.Directory.GetFiles(MSMConfig.GetValue("app_params", "attachment_path")).Length;
                int AnzahlOrdner = System.IO.Directory.GetDirectories(MSMConfig.GetValue("app_params", "attachment_path")).Length;
                if (AnzahlDateien >= 1 | AnzahlOrdner >=1)
                {
                    ni.Icon = Properties.Resources.lock_yellow;
                    ni.Text = "atCrypt " + version + "\nVersandbox enthält Daten";
                    return true;
                }
                else
                {
                    ni.Icon = Properties.Resources.lock_silver;
                    ni.Text = "atCrypt " + version + "\nVersandbox leer";
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Trayicon Status konnte nicht geändert werden. Ursache: " + ex.Message);
                return false;
            }

        }

        
        /// <summary>
        /// When the watcher is off, the pending-path list is reset, the path is taken from the
        /// settings and subfolders are included. Removing the handler before adding it keeps
        /// exactly one subscription across restarts. Enabling events on a missing folder throws;
        /// that is logged and the watcher stays off. The start is logged only if the watcher really
        /// runs.
        /// </summary>
        private void StartFileSystemWatcher()
        {
            
            if (!FSW.EnableRaisingEvents)
            {
                try
                {
                    // FSW_Created can only run after this point, because the handler is attached
                    // below, so changedList is never null inside it.
                    changedList = new List<string>();
                    FSW.Path = MSMConfig.GetValue("app_params", "attachment_path");
                    FSW.IncludeSubdirectories = true;
                    FSW.Created -= new System.IO.FileSystemEventHandler(FSW_Created);
                    FSW.Created += new System.IO.FileSystemEventHandler(FSW_Created);
                    FSW.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Log.EintragFehler("Versandboxüberwachung konnte nicht gestartet werden. Ursache: " + ex.Message);
                }
            }
            else
            {
                FSW.EnableRaisingEvents = true;
            }

            if (FSW.EnableRaisingEvents)
            {
                Log.EintragEreignis("Versanboxüberwachung gestartet");
            }
        }
        /// <summary>
        /// Logs "gestoppt" whenever the watcher ends up off, also when it was already off.
        /// </summary>
        private void StopFileSystemWatcher()
        {
            if (FSW.EnableRaisingEvents)
            {
                try
                {
                    FSW.EnableRaisingEvents = false;
                }
                catch (Exception ex)
                {
                    Log.EintragFehler("Versandboxüberwachung konnte nicht beendet werden. Ursache: " + ex.Message);
                }
            }
            if (!FSW.EnableRaisingEvents)
            {
                Log.EintragEreignis("Versanboxüberwachung gestoppt");
            }

        }
        
        /// <summary>
        /// Writes a desktop shortcut to the stored folder path, using the icon from the res folder.
        /// Saving under the same name replaces an existing shortcut. The desktoplink flag is stored
        /// as "true" only after a successful save.
        /// </summary>
        private void CreateLink()
        {
            string targetPath = MSMConfig.GetValue("app_params", "attachment_path");
            string desktop_ordner = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\";
            string linkName = "atCrypt Versandbox";




            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = wsh.CreateShortcut(
                    desktop_ordner + linkName + ".lnk")
                    as IWshRuntimeLibrary.IWshShortcut;
            shortcut.TargetPath = targetPath;
            shortcut.IconLocation = System.Threading.Thread.GetDomain().BaseDirectory + "res\\versandbox.ico";

            try
            {
                shortcut.Save();
                MSMConfig.SetValue("app_params", "desktoplink", "true");
            }
            catch
            {
                System.Windows.MessageBox.Show("Fehler beim erstellen der Verknüpfung auf Desktop aufgetreten!" + "\nBitte die Zurgiffsberechtigungen für das Verzeicheniss:" + "\n\n- " + targetPath + "\nüberprüfen!", "Fehler beim Erstellen der Autostart - Verknüpfung!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// The flag is cleared before the delete is attempted, and deleting a shortcut that does
        /// not exist raises no error.
        /// </summary>
        private void DeleteLink()
        {
            MSMConfig.SetValue("app_params", "desktoplink", "false");
            string desktop_ordner = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\";
            try
            {
                File.Delete(desktop_ordner + "atCrypt Versandbox.lnk");
            }
            catch
            {
                System.Windows.MessageBox.Show("Fehler beim Löschen der Verknüpfung auf dem desktop aufgetreten!" + "\nBitte die Zurgiffsberechtigungen für das Verzeicheniss:" + "\n\n- " + desktop_ordner + "\nüberprüfen!", "Fehler beim Löschen der Desktop - Verknüpfung!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }



        /// <summary>
        /// The desktop-link checkbox creates or removes the shortcut immediately.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CreateLink();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DeleteLink();
        }

        private void button_Verzeichnis_open_Click(object sender, RoutedEventArgs e)
        {
            // The path is quoted so that folders with spaces reach Explorer as one argument;
            // nothing happens if the folder no longer exists.
            if(System.IO.Directory.Exists(textBox_Anhang.Text )) System.Diagnostics.Process.Start("explorer.exe", "\"" + textBox_Anhang.Text + "\"");
        }

        private void Button_Onlinehilfe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://product-site.example/benutzerhandbuch.html");
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Benutzerhandbuch online konnte nicht geöffnet werden. Ursache: " + ex.Message);
            }
        }

        /// <summary>
        /// Zips the whole settings folder to the chosen file. CreateFromDirectory throws when that
        /// zip already exists, even after the save dialog has asked to overwrite it, and such
        /// errors are only logged.
        /// </summary>
        private void Button_Einstellungen_Sichern_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "zip files (*.zip)|*.zip";
                dlg.FileName = "atCrypt_Settings.zip";
                Nullable<bool> result = dlg.ShowDialog();
                if (result==true)
                {
                    System.IO.Compression.ZipFile.CreateFromDirectory(work_dir+@"\settings", dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Log.EintragFehler("Einstellungen konnten nicht exportiert werden. Ursache: " + ex.Message);
            }



        }

        /// <summary>
        /// Replaces the settings folder with the contents of a chosen zip after a confirmation,
        /// then closes the app, because the new settings take effect only on the next start. The
        /// restore covers settings, contacts and licence, as the prompt lists.
        /// </summary>
        private void Button_Einstellungen_Wiederherstellen_Click(object sender, RoutedEventArgs e)
        {
            Log.EintragEreignis("Einstellungen-Import gestartet.");
            string ausgabe="atCrypt Konfiguration wird eingelesen."
                + "\n\nFolgende Daten werden importiert:"
                + "\n- Alle atCrypt Einstellungen"
                + "\n- atCrypt Kontaktliste"
                + "\n- Lizenzinformationen"
                +"\n\nFortfahren?";
            MessageBoxResult result = System.Windows.MessageBox.Show(ausgabe, "Einstellungen Import",MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // Configure open file dialog box
                    Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                    dlg.Filter = "zip files (*.zip)|*.zip";

                    // Process open file dialog box results 
                    if (dlg.ShowDialog() == true)
                    {
                        // Opening the archive first keeps the settings if it is no readable zip file.
                        System.IO.Compression.ZipFile.OpenRead(dlg.FileName).Dispose();
                        // ExtractToDirectory without an overwrite flag throws when a target file
                        // already exists, so the folder is emptied before extraction.
                        ClassOrdnerLeeren.leere(work_dir + @"\settings");
                        System.IO.Compression.ZipFile.ExtractToDirectory(dlg.FileName, work_dir + @"\settings");
                        MessageBox.Show("Konfiguration erfolgreich importiert.\nDamit diese verwendet werden kann, muß atCrypt neu gestartet werden.\n\natCrypt wird jetzt beendet, bitte starten Sie das Programm neu.", "atCrypt Konfiguration eingelesen.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Log.EintragEreignis("Einstellungen-Import abgeschlossen. atCrypt wird beendet.");
                        // Closing runs Konfiguration_Closing, which shuts the application down.
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Die Konfiguration konnte nicht importiert werden!\n\nBitte überprüfen Sie die atCrypt Logdatei auf Fehler.", "atCrypt Konfiguration nicht eingelesen.", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Log.EintragFehler("Eintellungen-Import fehlgeschlagen. Ursache: " + ex.Message);
                }
            }
            else
            {
                Log.EintragEreignis("Einstellungen-Import abgebrochen.");
            }
        }

        private void Button_Supportanfrage_Click(object sender, RoutedEventArgs e)
        {
            WindowSupportanfrage Support = new WindowSupportanfrage(); 
            Support.Show();
        }


        /// <summary>
        /// Downloads the installer to a path relative to the current working directory, starts it
        /// and then shuts the application down. A failed download also ends the application, after
        /// a log entry and a message.
        /// </summary>
        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            Log.EintragEreignis("Onlineupdate wird ausgeführt.");
            System.Net.WebClient wc = new System.Net.WebClient();

            try
            {
                wc.DownloadFile("https://product-site.example/download/send/0-/1-setup.html", "temp\\setup.exe");
            }
            catch (Exception ex)
            {
                Log.EintragFehler("atCrypt Updateseite konnte nicht aufgerufen werden. Ursache: " + ex.Message);
                MessageBox.Show("Fehler beim Einlesen des Updates aufgetreten." + "\n\nBitte überprüfen Sie die atCrypt Logdatei auf Fehler"+"\nund wiederholen den Vorgang zu neinem späteren Zeitpunkt.", "Fehler beim Onlineupdate aufgetreten", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                return;
            }

            MessageBox.Show("Das Update wurde erfolgreich geladen und wird jetzt installiert." + "\nBitte starten Sie atCrypt nach dem Update neu.", "Onlineupdate erfolgreich geladen", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            try
            {
                System.Diagnostics.Process.Start("temp\\setup.exe");
            }
            catch (Exception ex)
            {
                Log.EintragFehler("atCrypt Update konnte aus dem temp Verzeichnis nicht gestartet werden. Ursache: " + ex.Message);
                MessageBox.Show("Fehler beim Einlesen des Updates aufgetreten." + "\n\nBitte überprüfen Sie die atCrypt Logdatei auf Fehler" + "\nund wiederholen den Vorgang zu neinem späteren Zeitpunkt.", "Fehler beim Onlineupdate aufgetreten", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }


            Application.Current.Shutdown();

        }

        /// <summary>
        /// Shown on every click of the MAPI option as a reminder of what that mode needs.
        /// </summary>
        private void radioButton_MAPI_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Bitte Beachten:" + "\n" + "In dieser Einstellung erfolgt der Emailversand über einen lokal installierten Emailclient." + "\n\n" + "Stellen Sie sicher, daß ein Emailclient auf Ihren Computer installiert und konfiguriert wurde." + "\n" + "Der Emailclient sollte permanennt geöffnet sein, während Sie mit atCrypt arbeiten." + "\n\n" + "Ihre atCrypt Signatur ist in dieser Einstellung nicht verfügbar.", "atCrypt MAPI  Modus", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Paths whose size-settling timer is still pending. Timer callbacks on thread-pool threads
        /// share it under a lock, and StartFileSystemWatcher replaces it whenever watching starts
        /// from the stopped state.
        /// </summary>
        private static IList<string> changedList;
    }
}
