using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Versandvorbereitung.xaml
    /// </summary>
    public partial class Versandvorbereitung : Window
    {
        /// <summary>
        /// Initialisierung InitializeComponent()
        /// </summary>
        public Versandvorbereitung()
        {
            // Field initializers run before this constructor body, so MSMConfig and Log already
            // exist when the XAML event handlers fire.
            InitializeComponent();
        }

        /// <summary>
        /// Pfad zur XML-Datei mit den ausgelagerten Parametern
        /// </summary>
        string XMLFileSettings = AppDomain.CurrentDomain.BaseDirectory + "settings\\settings.xml";
        /// <summary>
        /// Objekt der Klasse ClassMSMSettings
        /// </summary>
        ClassMSMSettings MSMConfig = new ClassMSMSettings( AppDomain.CurrentDomain.BaseDirectory + "settings\\settings.xml" );

        /// <summary>
        /// This is a null placeholder child. A node whose only entry is this placeholder shows an
        /// expand arrow, and folder_Expanded swaps it for the real contents on first expansion.
        /// Because the placeholder is null, no real child entry may be null.
        /// </summary>
        object dummyNode = null;

        /// <summary>
        /// Methode wird aufgerufen wenn im Treeview ein neues Element selektiert wird.
        /// Sobald Dateien im Sendeverzeichnis liegen, werden die senden und löschen Buttons aktiviert.
        /// </summary>
        private void TreeView_Dateien_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            // This runs on every selection change and re-reads the outgoing folder from disk, so
            // the buttons follow the files even when they change outside this window. GetFiles
            // throws if the configured path is null or the directory does not exist.
            String attachment_pfad = MSMConfig.GetValue( "app_params", "attachment_path" );                     // Pfad zu den Dateien und Ordnern für den Datenversand holen
            int filesCount = Directory.GetFiles( attachment_pfad ).Length;          
            int dirCount = Directory.GetDirectories( attachment_pfad ).Length;      
            if( filesCount >= 1 | dirCount >= 1 ) {                                                             // Sobald Dateien im Sendeverzeichnis liegen, werden die Buttons aktiviert
                button_senden.IsEnabled = true;
                button_del.IsEnabled            = true;
            } else {
                button_senden.IsEnabled         = false;
                button_del.IsEnabled            = false;
            }
        }
        /// <summary>
        /// Methode wird aufgerufen sobald das Fenster (1) angezeigt wird.
        /// Hier wird der Inhalt des Sendeverzeichnis in die Anzeige der Versandvorbereitung eingelesen.
        /// Sobald Dateien im Sendeverzeichnis liegen, werden die senden und löschen Buttons aktiviert.
        /// </summary>
        private void TreeView_Dateien_Loaded(object sender, RoutedEventArgs e) {
            // The enable rule here must stay identical to the one in
            // TreeView_Dateien_SelectedItemChanged.
            String attachment_pfad = MSMConfig.GetValue( "app_params", "attachment_path" );                         // Pfad zu den Dateien und Ordnern für den Datenversand holen

            int filesCount = Directory.GetFiles( attachment_pfad ).Length;
            int dirCount = Directory.GetDirectories( attachment_pfad ).Length;
            if( filesCount >= 1 | dirCount >= 1 ) {                                                                 // Sobald Dateien im Sendeverzeichnis liegen, werden die Buttons aktiviert
                button_senden.IsEnabled = true;
                button_del.IsEnabled            = true;
            } else {
                button_senden.IsEnabled         = false;
                button_del.IsEnabled            = false;
            }


            // Prüfen ob überwachung der Anhanggrössen aktiviert ist
            String warning = MSMConfig.GetValue( "app_params", "warning" );
            // This one total feeds both the displayed size and the threshold test below.
            long anhanggroesse = DirectorySize.GetDirectorySize( attachment_pfad, true ); // Gesamter Anhanggrösse ermitteln ( wird unten noch gebraucht )

            long groesseZumAnzeigen = 0;
            string messeinheit = "";
            // The units are decimal and the division truncates. 2,500,000 shows as "2 MB", 999,999
            // shows as "999 KB", and anything below 1000 shows as "0 KB".
            if( anhanggroesse >= 1000000 ) {                                    // Groesse in MB oder KB 
                groesseZumAnzeigen = anhanggroesse / 1000000;
                messeinheit = "MB";
            } else {
                groesseZumAnzeigen = anhanggroesse / 1000;
                messeinheit = "KB";
            }


            // The check is on only for the exact lowercase text "true". The comparison is
            // case-sensitive, so "True" leaves it off.
            if( warning == "true" ) {
                try {
                    // Convert.ToInt32 throws on non-numeric text. The catch then logs and shows the
                    // size without a warning. A null value converts to 0, which makes every size
                    // trigger the warning.
                    int warningMB = Convert.ToInt32( MSMConfig.GetValue( "app_params", "warning_mb" ) ); // Warnschwelle in MB als Integer 

                    // Both sides are whole MB after truncation and the test is "at least". With
                    // warning_mb = 10, a total of 10,000,000 warns and 9,999,999 does not.
                    if( ( anhanggroesse / 1000000 ) >= warningMB ) {                                    // Prüfen ob Anhanggrösse grösser warning_mb ist
                        Log.EintragWarnung("Anhanggrösse " + groesseZumAnzeigen + " " + messeinheit + " ist höher als die eingestellte Warnschwelle von " + warningMB + " MB!");
                        Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
                        Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Red;
                        // button_senden_Click reads this flag to ask for a second confirmation. It
                        // is set only in this try and catch and in the same ones in button_del_Click.
                        groesse_zu_hoch = true;                                                                 // Benachrichtigung dass ein Eintrag in der Versandbox grösser ist als die eingestellte Warnschwelle
                    } else {
                        Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
                        Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                        groesse_zu_hoch = false;
                    }
                } catch {
                    Log.EintragFehler("Fehler beim Ermitteln des Wertes für Warnschwelle Anhanggrösse!");  // Eintrag im Fehlerprotokoll, wenn Wert für MB in settings.xml nicht passt
                    Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit;
                    Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                    groesse_zu_hoch = false;
                }

            } else {
                Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
            }



            // Ordner im TreeView einfügen
            String[] folders = Directory.GetDirectories( attachment_pfad );
            // Folders are added before files, so directories are listed first. Each folder node gets
            // the placeholder so its contents are read only when it is expanded; files get none.
            for( var i = 0; i < folders.Length; i++ ) {
                // create new tree node
                var folder = folders[i];
                TreeViewItem item = new TreeViewItem();
                // The header is the text after the last backslash. Tag keeps the full path, which
                // the expand and delete handlers read back.
                item.Header = folder.Substring( folder.LastIndexOf( "\\" ) + 1 );
                item.Tag = folder;                                                                      //pfad
                item.FontWeight = FontWeights.Normal;
                item.Items.Add( dummyNode );
                item.Expanded += new RoutedEventHandler( folder_Expanded );

                TreeView_Dateien.Items.Add( item );

            }

            // Dateien im TreeView einfügen
            String[] files = Directory.GetFiles( attachment_pfad );
            for( var i = 0; i < files.Length; i++ ) {
                // create new tree node
                var file = files[i];
                TreeViewItem item = new TreeViewItem();
                item.Header = file.Substring( file.LastIndexOf( "\\" ) + 1 );
                item.Tag = file;                                                                      //pfad
                item.FontWeight = FontWeights.Normal;
                item.Expanded += new RoutedEventHandler( folder_Expanded );

                TreeView_Dateien.Items.Add( item );
            }
        }


        /// <summary>
        /// Methode wird aufgerufen wenn ein Ordner aufgeklappt wird.
        /// Im Verzeichnis wirde nach Ordnern und Dateien gesucht und in den TreeView eingetragen.
        /// </summary>
        private void folder_Expanded( object sender, RoutedEventArgs e ) {
            // Expanded is a routed event that bubbles, so expanding a nested node also raises it
            // on every ancestor with sender set to that ancestor. The placeholder test keeps
            // ancestors that are already filled from being reloaded.
            TreeViewItem item = (TreeViewItem)sender;
            // Contents are read once per node. Later changes on disk are not shown until the list
            // is rebuilt.
            if( item.Items.Count == 1 && item.Items[0] == dummyNode ) {
                // The placeholder is removed before reading. If reading fails, the node stays
                // empty and the next expansion does not try again.
                item.Items.Clear();
                try {
                    // Ordner im TreeView einfügen
                    foreach( string s in Directory.GetDirectories( item.Tag.ToString() ) ) {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = s.Substring( s.LastIndexOf( "\\" ) + 1 );
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Items.Add( dummyNode );
                        subitem.Expanded += new RoutedEventHandler( folder_Expanded );
                        item.Items.Add( subitem );
                    }
                    //Dateien im TreeView einfügen
                    foreach( string s in Directory.GetFiles( item.Tag.ToString() ) ) {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = s.Substring( s.LastIndexOf( "\\" ) + 1 );
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Expanded += new RoutedEventHandler( folder_Expanded );
                        item.Items.Add( subitem );
                    }
                } catch( Exception exp ) {
                    Log.EintragFehler("Sendebericht konnte nicht generiert werden. Ursache: " + exp.Message);  // Eintrag im Fehlerprotokoll, wenn das Verzeichnis nicht eingelesen werden konnte
                }
            }
        }

        /// <summary>
        /// Methode wird aufgerufen sobald der Button zum löschen eines Eintrages in der Versandbox betätigt wird.
        /// </summary>
        private void button_del_Click( object sender, RoutedEventArgs e ) {
            // No SelectedValuePath is set, so SelectedValue is the selected item itself. The test
            // below therefore just means "something is selected". A null SelectedItem casts to
            // null without throwing.
            TreeViewItem itemSelected = (TreeViewItem)TreeView_Dateien.SelectedItem;

            if( TreeView_Dateien.SelectedValue != null ) {

                MessageBoxResult MsgBoxResult = MessageBox.Show( "Soll " + itemSelected.Header.ToString() + " aus der Versandbox gelöscht werden?", "Inhalt löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question );

                if( MsgBoxResult == MessageBoxResult.Yes ) {
                    // Tag may hold a folder or a file path. Both Exists tests run, so whichever
                    // one matches does the deletion.
                    DirectoryInfo dInfo = new DirectoryInfo( itemSelected.Tag.ToString() );
                    if( Directory.Exists( itemSelected.Tag.ToString() ) ) {
                        // ReadOnly is cleared on the whole tree first, because a recursive Delete
                        // is refused on read-only entries.
                        try {
                            UpdateFileAttributes( dInfo );
                            dInfo.Delete( true );
                        } catch( Exception ie ) {
                            Log.EintragFehler("Verzeichnis \"" + itemSelected.Tag.ToString() + "\" konnte nicht gelöscht werden! Ursache: " + ie.Message);
                        }

                    }

                    FileInfo fileInfo = new FileInfo( itemSelected.Tag.ToString() );
                    if( File.Exists( itemSelected.Tag.ToString() ) ) {
                        try {

                            // Setting Normal clears ReadOnly, which File.Delete would otherwise
                            // refuse.
                            File.SetAttributes( itemSelected.Tag.ToString(), FileAttributes.Normal ); // Wertet die Attribute der Datei im aktuellen Pfad aus und legt sie fest.
                            fileInfo.Delete();
                        } catch( Exception ie ) {
                            Log.EintragFehler("Datei \"" + itemSelected.Tag.ToString() + "\" konnte nicht gelöscht werden! Ursache: " + ie.Message);
                        }

                    }
                }

                // The list is rebuilt from disk even when the user answered No, and the previous
                // selection goes with it.
                TreeView_Dateien.Items.Clear();
                String attachment_pfad = MSMConfig.GetValue( "app_params", "attachment_path" );                         // Pfad zu den Dateien und Ordnern für den Datenversand holen


                // Grösse der Anhänge anzeigen im Label und ggf. farblich markieren, wenn Grösse grösser Eingestellter Wert in settings.xml ist.

                // Prüfen ob überwachung der Anhanggrössen aktiviert ist
                String warning = MSMConfig.GetValue( "app_params", "warning" );
                // From here on this repeats the size display and threshold logic of
                // TreeView_Dateien_Loaded. Any change to units, threshold or label must be made in
                // both places.
                long anhanggroesse = DirectorySize.GetDirectorySize( attachment_pfad, true ); // Gesamter Anhanggrösse ermitteln ( wird unten noch gebraucht )
                long groesseZumAnzeigen = 0;
                string messeinheit = "";
                if( anhanggroesse >= 1000000 ) {                                    // Groesse in MB oder KB 
                    groesseZumAnzeigen = anhanggroesse / 1000000;
                    messeinheit = "MB";
                } else {
                    groesseZumAnzeigen = anhanggroesse / 1000;
                    messeinheit = "KB";
                }

                if( warning == "true" ) {
                    try {
                        int warningMB = Convert.ToInt32( MSMConfig.GetValue( "app_params", "warning_mb" ) ); // Warnschwelle in MB als Integer 

                        if( ( anhanggroesse / 1000000 ) >= warningMB ) {                                    // Prüfen ob Anhanggrösse grösser warning_mb ist
                            Log.EintragWarnung("Anhanggrösse " + groesseZumAnzeigen + " " + messeinheit + " ist höher als die eingestellte Warnschwelle von " + warningMB + " MB!");
                            Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
                            Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Red;
                            groesse_zu_hoch = true;                                                                 // Benachrichtigung dass ein Eintrag in der Versandbox grösser ist als die eingestellte Warnschwelle
                        } else {
                            Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
                            Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                            groesse_zu_hoch = false;
                        }
                    } catch {
                        Log.EintragFehler("Fehler beim Ermitteln des Wertes für Warnschwelle Anhanggrösse!");  // Eintrag im Fehlerprotokoll, wenn Wert für MB in settings.xml nicht passt
                        Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit;
                        Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                        groesse_zu_hoch = false;
                    }

                } else {
                    Label_Anhanggroesse.Foreground = System.Windows.Media.Brushes.Black;
                    Label_Anhanggroesse.Content = "Die Grösse der Dateien beträgt " + groesseZumAnzeigen + " " + messeinheit; // Ausgabe der MB Anzahl im Label Anhanggroesse
                }

                // Ordner im TreeView einfügen
                String[] folders = Directory.GetDirectories( attachment_pfad );
                for( var i = 0; i < folders.Length; i++ ) {
                    // create new tree node
                    var folder = folders[i];
                    TreeViewItem item = new TreeViewItem();
                    item.Header = folder.Substring( folder.LastIndexOf( "\\" ) + 1 );
                    item.Tag = folder;                                                                      //pfad
                    item.FontWeight = FontWeights.Normal;
                    item.Items.Add( dummyNode );
                    item.Expanded += new RoutedEventHandler( folder_Expanded );

                    TreeView_Dateien.Items.Add( item );

                }

                // Dateien im TreeView einfügen
                String[] files = Directory.GetFiles( attachment_pfad );
                for( var i = 0; i < files.Length; i++ ) {
                    // create new tree node
                    var file = files[i];
                    TreeViewItem item = new TreeViewItem();
                    item.Header = file.Substring( file.LastIndexOf( "\\" ) + 1 );
                    item.Tag = file;                                                                      //pfad
                    item.FontWeight = FontWeights.Normal;
                    item.Expanded += new RoutedEventHandler( folder_Expanded );

                    TreeView_Dateien.Items.Add( item );
                }

            } else {
                MessageBox.Show( "Es wurde keine Datei zum Löschen ausgewählt!\n\nBitte eine Datei in der Liste zum Löschen markieren.", "Keine Datei zum Löschen ausgewählt", MessageBoxButton.OK, MessageBoxImage.Information );
            }
        }


        /// <summary>
        /// Variable für Ausgabe
        /// </summary>
        public string OutputParam { get; private set; }
        /// <summary>
        /// Methode wird aufgerufen sobald der Button zum späteren Versand betätigt wird.
        /// </summary>
        private void button_nicht_senden_Copy_Click( object sender, RoutedEventArgs e ) {
            // OutputParam is the result the caller reads after Close: "Later", "Senden" or "Exit".
            // It stays null if the window is closed any other way, for example from the title bar.
            OutputParam = "Later";  // Übergibt an den Aufrufer dass der Versand nicht sofort ausgeführt wird
            this.Close();

        }

        private void button_senden_Click( object sender, RoutedEventArgs e ) {
            // Prüfung ob Datei in Versandbox grösser ist als Eintrag in config, wenn ja nochmal bestätigung des Versandes anzeigen.

            String warning = MSMConfig.GetValue( "app_params", "warning" );
            // This value is kept as text and used only inside the message. It is not parsed here.
            String warningMB = MSMConfig.GetValue( "app_params", "warning_mb" );

            // Both conditions are needed. groesse_zu_hoch is left untouched while the check is
            // off, so it can still hold true from an earlier run.
            if( warning == "true" && groesse_zu_hoch ) {
                MessageBoxResult MsgBoxResult = MessageBox.Show( "Achtung:\nDie Grösse der Inhalte in der Versandbox beträgt mehr als " + warningMB + " MB.\n\nSoll der Emailversand dennoch gestartet werden?", "Grösse der Anhänge zu hoch.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation );
                // Answering No keeps the window open and leaves OutputParam unchanged.
                if( MsgBoxResult == MessageBoxResult.Yes ) {
                    OutputParam = "Senden";                 // Übergibt an den Aufrufer dass die Mails versendet werden können?
                    this.Close();
                }
            } else {
                OutputParam = "Senden";                 // Übergibt an den Aufrufer dass die Mails versendet werden können?
                this.Close();
            }
        }

        /// <summary>
        /// Methode zur zurücksetzen der Attribute von Verzeichnissen zur löschung.
        /// </summary>
        private static void UpdateFileAttributes( DirectoryInfo dInfo ) {
            // Only the ReadOnly bit is removed and all other attributes are kept. The recursion
            // goes one call deeper per folder level, covering the whole tree.
            dInfo.Attributes = dInfo.Attributes & ~FileAttributes.ReadOnly;
            foreach( FileInfo fi in dInfo.GetFiles() ) {

                fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
            }
            foreach( DirectoryInfo di in dInfo.GetDirectories() ) {
                UpdateFileAttributes( di );
            }
        }

        /// <summary>
        /// Methode wird aufgerufen wenn der Button zum beenden von atCrypt betätigt wird.
        /// </summary>
        private void button_Ende_Click( object sender, RoutedEventArgs e ) {
            // Sicherheitsabfrage ob die Anwendung beendet werden soll

            MessageBoxResult MsgBoxResult = MessageBox.Show( "atCrypt wird jetzt beendet und es findet\nkeine weitere Überwachung der Versandbox statt.\n\natCrypt beenden?", "atCrypt beenden?", MessageBoxButton.YesNo, MessageBoxImage.Question );
            // Answering No leaves the window open and OutputParam unchanged.
            if( MsgBoxResult == MessageBoxResult.Yes ) {
                OutputParam = "Exit";                 // Übergibt an den Aufrufer dass nicht versendet werden soll aber die app geschlossen werden kann?
                this.Close();
            }
        }

        /// <summary>
        /// Methode wird aufgerufen wenn der Button zum löschen aller Einträge in der Versandbox betätigt wird.
        /// </summary>
        private void button_del_all_Click( object sender, RoutedEventArgs e ) {
            // Sicherheitsabfrage ob Versandbox wirklich geleert werden soll!

            MessageBoxResult MsgBoxResult = MessageBox.Show( "Alle Inhalte aus der Versandbox löschen?", "Versandbox leeren", MessageBoxButton.OKCancel, MessageBoxImage.Question );
            if( MsgBoxResult == MessageBoxResult.OK ) {
                // The "ok" or "fehler" result is not checked. Because the list below is rebuilt
                // from disk, anything that could not be deleted still appears.
                ClassOrdnerLeeren.leere( MSMConfig.GetValue( "app_params", "attachment_path" ) );             // Ordner Leeren
                TreeView_Dateien.Items.Clear();

                // Ordner im TreeView einfügen
                String[] folders = Directory.GetDirectories( MSMConfig.GetValue( "app_params", "attachment_path" ) );
                for( var i = 0; i < folders.Length; i++ ) {
                    // create new tree node
                    var folder = folders[i];
                    TreeViewItem item = new TreeViewItem();
                    item.Header = folder.Substring( folder.LastIndexOf( "\\" ) + 1 );
                    item.Tag = folder;                                                                      //pfad
                    item.FontWeight = FontWeights.Normal;
                    item.Items.Add( dummyNode );
                    item.Expanded += new RoutedEventHandler( folder_Expanded );

                    TreeView_Dateien.Items.Add( item );

                }

                // Dateien im TreeView einfügen
                String[] files = Directory.GetFiles( MSMConfig.GetValue( "app_params", "attachment_path" ) );
                for( var i = 0; i < files.Length; i++ ) {
                    // create new tree node
                    var file = files[i];
                    TreeViewItem item = new TreeViewItem();
                    item.Header = file.Substring( file.LastIndexOf( "\\" ) + 1 );
                    item.Tag = file;                                                                      //pfad
                    item.FontWeight = FontWeights.Normal;
                    item.Expanded += new RoutedEventHandler( folder_Expanded );

                    TreeView_Dateien.Items.Add( item );
                }
                // Entries that could not be deleted are listed again and can still be sent.
                button_senden.IsEnabled = TreeView_Dateien.Items.Count > 0;
            }
        }



        /// <summary>
        /// Variable zum Öffnungsstatus der Versandbox
        /// </summary>
        public bool VersandBoxClosed { get; private set; }
        private void Window_Versandvorbereitung_Closing( object sender, System.ComponentModel.CancelEventArgs e ) {
            // This is set on every close path, including the title bar and the Close calls in the
            // buttons, so callers can tell the window is gone.
            VersandBoxClosed = true;
            String attachment_pfad = MSMConfig.GetValue( "app_params", "attachment_path" );
            ListeLeer = Directory.GetFiles( attachment_pfad ).Length == 0 && Directory.GetDirectories( attachment_pfad ).Length == 0;
        }

        /// <summary>
        /// Variable zum Status der Versandbox
        /// </summary>
        public bool ListeLeer { get; private set; } 
        /// <summary>
        /// This starts as false, so Send asks for no confirmation until a size check has completed
        /// without error.
        /// </summary>
        private bool groesse_zu_hoch = false;

        /// <summary>
        /// Ausgewähltes Bild
        /// </summary>
        public string SelectedImagePath { get; set; }
        ClassLogFile Log = new ClassLogFile();

    } 
} // Namespace
