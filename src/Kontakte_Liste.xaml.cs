/*
 * Shows the contacts kept by ClassKontakt in a list and lets the user add, edit and delete them,
 * or pick one as recipient. On Loaded the contacts file is created if it is missing, the pick
 * button is shown when the caller set mailto beforehand, and the list is filled. The edit dialog
 * reports changes through its OnChangeStatusListe event, which reloads the whole list. Picking
 * reads the contact's stored settings, fills the result properties and closes the window, and the
 * caller reads those properties afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Kontakte_Liste.xaml
    /// </summary>
    public partial class Kontakte_Liste : Window
    {
        /// <summary>
        /// Only its existence is checked here; all reading and writing of the file goes through
        /// ClassKontakt.
        /// </summary>
        private string XMLFileContacts = Thread.GetDomain().BaseDirectory + @"settings\contacts.xml";
        ClassLogFile Log = new ClassLogFile();

        /// <summary>
        /// Vom Aufrufer gesetzt: true, wenn ein Empfänger ausgewählt werden soll ("Übernehmen").
        /// </summary>
        public bool mailto { get; set; }

        // Ergebnisse für den Aufrufer. Ohne "Übernehmen" bleibt abbruch true und Adresse und Passwort leer.
        public string email { get; private set; }
        public string passwort { get; private set; }
        public bool SFX { get; private set; }
        public bool ZIP { get; private set; }
        public bool umbenennen { get; private set; }
        public bool passwort_senden { get; private set; }
        /// <summary>
        /// Set to true in the constructor and set to false only when a contact is picked, so
        /// closing the window any other way reports a cancel.
        /// </summary>
        public bool abbruch { get; private set; }

        public Kontakte_Liste()
        {
            InitializeComponent();
            email = "";
            passwort = "";
            abbruch = true;
        }

        private void Fenster_Kontakte_Loaded(object sender, RoutedEventArgs e)
        {
            // The file is created first so that the SelectContactList call in Kontakte_Laden
            // always has a file to read.
            if (!File.Exists(XMLFileContacts))
            {
                ClassKontakt.CreateFile();
            }
            // Checked only once, on Loaded, so mailto has to be set before the window is shown.
            if (mailto)
            {
                Button_Uebernehmen.Visibility = Visibility.Visible;
            }
            Kontakte_Laden();
        }

        /// <summary>
        /// Kontaktliste aus contacts.xml lesen ("Name#email;" je Kontakt, die Werte maskiert)
        /// </summary>
        private void Kontakte_Laden()
        {
            ListView_Kontakte.Items.Clear();
            string liste = ClassKontakt.SelectContactList();
            // The list was cleared above, so after a read error it stays empty.
            if (liste == "fehler")
            {
                MessageBox.Show("Die Kontaktliste konnte nicht gelesen werden!\nBitte das atCrypt Log auf Fehler prüfen.", "atCrypt - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            foreach (string eintrag in liste.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] feld = eintrag.Split('#');
                ListView_Kontakte.Items.Add(new Kontakt() { name = Uri.UnescapeDataString(feld[0]), email = Uri.UnescapeDataString(feld[1]) });
            }
        }

        // Ausgewählter Kontakt, sonst Hinweis und null
        private Kontakt Auswahl(string aktion)
        {
            // Null when no row is selected, which the callers use as their signal to do nothing.
            Kontakt kontakt = ListView_Kontakte.SelectedItem as Kontakt;
            if (kontakt == null)
            {
                MessageBox.Show("Es wurde kein Kontakt zum " + aktion + " ausgewählt!\n\nBitte einen Kontakt in der Liste markieren.", "Kein Kontakt ausgewählt", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return kontakt;
        }

        /// <summary>
        /// The passed value is not used; any reported change reloads the complete list.
        /// </summary>
        private void kontakt_OnChangeStatusListe(string wert)
        {
            Kontakte_Laden();
        }

        private void Kontakt_Bearbeiten(string mail)
        {
            // The email address serves as the key: an empty string opens the dialog for a new
            // contact, an address opens that contact for editing.
            Kontakt_Hinzufuegen dialog = new Kontakt_Hinzufuegen(mail);
            dialog.Owner = this;
            dialog.OnChangeStatusListe += new Kontakt_Hinzufuegen.ChangeStatusListe(kontakt_OnChangeStatusListe);
            dialog.ShowDialog();
        }

        private void Button_Neu_Click(object sender, RoutedEventArgs e)
        {
            Kontakt_Bearbeiten("");
        }

        private void Button_Bearbeiten_Click(object sender, RoutedEventArgs e)
        {
            Kontakt kontakt = Auswahl("Bearbeiten");
            if (kontakt != null) Kontakt_Bearbeiten(kontakt.email);
        }

        private void Button_Loeschen_Click(object sender, RoutedEventArgs e)
        {
            Kontakt kontakt = Auswahl("Löschen");
            if (kontakt == null) return;

            MessageBoxResult result = MessageBox.Show("Soll der Kontakt\n\n- " + kontakt.name + "\n- " + kontakt.email + "\n\naus der Kontaktliste gelöscht werden?", "Kontakt löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                if (ClassKontakt.DeleteContact(kontakt.email) == "ok")
                    Log.EintragEreignis("Kontakt " + kontakt.email + " gelöscht.");
                else
                    MessageBox.Show("Kontakt konnte nicht gelöscht werden!\nBitte das atCrypt Log auf Fehler prüfen.", "atCrypt - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                // The list is reloaded after success and after failure, so it shows what the file
                // now holds.
                Kontakte_Laden();
            }
        }

        private void Button_Uebernehmen_Click(object sender, RoutedEventArgs e)
        {
            Kontakt kontakt = Auswahl("Übernehmen");
            if (kontakt == null) return;

            // GetContact liefert Name;Passwort;SFX;ZIP;Umbenennen, Name und Passwort maskiert
            string[] feld = ClassKontakt.GetContact(kontakt.email).Split(';');
            // Fewer than five fields means the contact could not be read, for example when an
            // error text without ';' comes back.
            if (feld.Length < 5)
            {
                MessageBox.Show("Kontakt konnte nicht gelesen werden!\nBitte das atCrypt Log auf Fehler prüfen.", "atCrypt - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            email = kontakt.email;
            // Only the password is unescaped; the name in feld[0] is not used here.
            passwort = Uri.UnescapeDataString(feld[1]);
            // Only the exact text "true" turns an option on; any other value gives false.
            SFX = feld[2] == "true";
            ZIP = feld[3] == "true";
            umbenennen = feld[4] == "true";
            // Cleared before Close so the caller sees the picked contact as a valid result.
            abbruch = false;
            Close();
        }

        private void Button_Schliessen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Eintrag der Kontaktliste; die Namen sind die Bindungspfade der Spalten in der XAML.
        /// </summary>
        public class Kontakt
        {
            public string name { get; set; }
            public string email { get; set; }
        }
    }
}
