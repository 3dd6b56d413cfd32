/*
 * Browses the report files stored under log\History and shows the lines of a selected file as
 * table rows. The tree is filled lazily: each folder node gets a single null placeholder child so
 * that it shows an expander, and folder_Expanded replaces that placeholder with the real
 * subfolders and files on first expansion. On selection, the handler rebuilds the item's path
 * relative to log_Folder from the Header of each node up to the top level. If that path contains
 * ".log", it reads the file and splits each line at ';' into a Sendebericht row in the ListView.
 * Failures while reading folders are logged, and failures while reading a file are also shown in a
 * message box.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;

namespace VeldeFen
{
    public partial class Window_Sendebericht : Window
    {
        /// <summary>
        /// Root of the tree; paths rebuilt on selection are relative to this folder.
        /// </summary>
        private string log_Folder = AppDomain.CurrentDomain.BaseDirectory + @"log\History\";
        /// <summary>
        /// Placeholder child; an unexpanded folder node holds exactly this one null item.
        /// </summary>
        private object dummyNode = null;
        public string SelectedLogPath { get; set; }

        ClassLogFile Log = new ClassLogFile();

        public Window_Sendebericht()
        {
            InitializeComponent();
        }

        private void TreeView_Sendebericht_Loaded(object sender, RoutedEventArgs e)
        {
            // Top-level folders are listed newest write time first. Without a log folder the tree
            // stays empty.
            if (!Directory.Exists(log_Folder)) return;
            foreach (string s in Directory.GetDirectories(log_Folder).OrderByDescending(d => new DirectoryInfo(d).LastWriteTime))
            {
                TreeViewItem item = new TreeViewItem();
                // The header is the last path segment, so the full path is kept in Tag.
                item.Header = s.Substring(s.LastIndexOf("\\") + 1);
                item.Tag = s;
                item.FontWeight = FontWeights.Normal;
                // Lets the expander arrow show before the folder's contents are read.
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                item.Items.Refresh();
                // Ascending Header sort on this folder's children, which folder_Expanded replaces
                // with a descending sort once the folder is opened.
                item.Items.SortDescriptions.Clear();
                item.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
                this.TreeView_Sendebericht.Items.Add(item);
            }
        }

        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // True only on the first expansion; later expansions find real children, or none for
            // an empty folder, and skip reloading.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                // The placeholder is already cleared, so a folder that cannot be read stays empty
                // and the error is only logged.
                try
                {
                    foreach (string s in Directory.GetDirectories(item.Tag.ToString()).OrderByDescending(d => new DirectoryInfo(d).LastWriteTime))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        item.Items.Add(subitem);
                    }
                    // Files follow folders, each group ordered by write time, but the descending
                    // Header sort set below decides the order shown. Files get no placeholder, so
                    // they show no expander.
                    foreach (string s in Directory.GetFiles(item.Tag.ToString()).OrderByDescending(d => new FileInfo(d).LastWriteTime))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        item.Items.Add(subitem);
                    }
                    item.Items.Refresh();
                    item.Items.SortDescriptions.Clear();
                    // Sets the order actually shown, by name descending, so "b.log" appears before
                    // "a.log".
                    item.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Descending));
                }
                catch (Exception eFehler)
                {
                    Log.EintragFehler("Sendebericht konnte nicht generiert werden. Ursache: " + eFehler.Message);
                }
            }
        }

        private void Button_Schliessen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TreeView_Sendebericht_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The list is cleared on every selection change, including when the selection becomes
            // null.
            var tvi = (TreeView)sender;
            var item = (TreeViewItem)tvi.SelectedItem;
            this.ListView_Sendebericht.Items.Clear();
            if (item != null)
            {
                SelectedLogPath = "";
                string path = "";
                string temp_path = "";
                // Example: selecting file "x.log" under top folder "A" gives "x.log" on the first
                // pass, then "A" plus "\" plus "x.log", that is "A\x.log".
                do
                {
                    path = item.Header.ToString();
                    if (path.Contains("\\"))
                    {
                        temp_path = "";
                    }
                    SelectedLogPath = path + temp_path + SelectedLogPath;
                    temp_path = @"\";
                } while (!item.Parent.GetType().Equals(typeof(TreeView)) && ((item = (TreeViewItem)item.Parent) != null));
                // Substring test on the whole relative path, so a folder name containing ".log"
                // also passes.
                if (SelectedLogPath.Contains(".log"))
                {
                    try
                    {
                        string path_file = this.log_Folder + this.SelectedLogPath;
                        using (StreamReader reader = new StreamReader(path_file))
                        {
                            int i;
                            string str;

                            // Each line becomes one row: the first field gets " Uhr" appended,
                            // fields past the seventh are ignored, and a line with fewer than
                            // seven fields throws IndexOutOfRangeException.
                            for (i = 0; (str = reader.ReadLine()) != null; ++i)
                            {
                                string[] Sendeberichtsdatensatz = str.Split(';');
                                this.ListView_Sendebericht.Items.Add(
                                    new Sendebericht()
                                    {
                                        uhrzeit = Sendeberichtsdatensatz[0] + " Uhr",
                                        email_to = Sendeberichtsdatensatz[1],
                                        email_cc = Sendeberichtsdatensatz[2],
                                        versandart = Sendeberichtsdatensatz[3],
                                        passwort = Sendeberichtsdatensatz[4],
                                        betreff = Sendeberichtsdatensatz[5],
                                        status = Sendeberichtsdatensatz[6]
                                    }
                                );
                            }
                        }
                    }
                    catch (Exception eFehler)
                    {
                        // A missing file or a malformed line ends reading here; rows added before
                        // the failure stay in the list.
                        MessageBox.Show("Fehler beim Einlesen des Sendeberichts aufgetreten!\n\natCrypt konnte die Sendeberichtdatei im Dateisystem nicht einlesen.\nBitte wenden Sie sich an den Support.", "Fehler beim Einlesen der Sendeberichtsdatei.", MessageBoxButton.OK, MessageBoxImage.Hand);
                        Log.EintragFehler("Fehler beim Einlesen der Sendeberichtsdatei. Grund: " + eFehler.Message);
                    }
                }
            }
        }

        /// <summary>
        /// One line of a report file, holding its seven ';'-separated fields in file order.
        /// </summary>
        public class Sendebericht
        {
            public string uhrzeit { get; set; }
            public string email_to { get; set; }
            public string email_cc { get; set; }
            public string versandart { get; set; }
            public string passwort { get; set; }
            public string betreff { get; set; }
            public string status { get; set; }
        }
    }
}
