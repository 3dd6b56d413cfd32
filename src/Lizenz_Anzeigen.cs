/*
 * Shows the license holder's data and lets the user lock the license. The license string is
 * fetched when the window is created and split on semicolons when it loads, filling the text boxes
 * unless field 9 is "false". Pressing F2 reveals the lock button, whose click asks for
 * confirmation, calls the license server and shuts the application down on success.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Lizenz_Anzeigen.xaml
    /// </summary>
    public partial class Lizenz_Anzeigen : Window
    {
        public Lizenz_Anzeigen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the license string is fetched
        /// each time this window is created and is read later as semicolon-separated fields.
        /// </summary>
        string licensed = Class_lizenc_check.check_licence();
         /// <summary>
         /// The settings path is the application base directory plus settings\settings.xml; only
         /// the version entry under app_params is read here.
         /// </summary>
         ClassMSMSettings MSMConfig = new ClassMSMSettings(AppDomain.CurrentDomain.BaseDirectory + @"settings\settings.xml");
         ClassLogFile Log = new ClassLogFile();

        private void Fenster_Lizenzinformationen_Loaded(object sender, RoutedEventArgs e)
        {
            string[] feld_daten = licensed.Split(';');

            // Indexing field 9 needs at least ten fields. Only the exact value "false" leaves the
            // form empty; a tenth field of "Gesperrt", for example, still fills the boxes.
            if (feld_daten[9] != "false")
            {
                string version = MSMConfig.GetValue("app_params", "version");
                GroupBox_Lizenzinformationen.Header = "atCrypt " + version + " - Lizenzinformationen";

                string[] feld_objekte = licensed.Split(';');
                // Fields 0 and 3 to 7 go to company, street, house number, postal code, city and
                // e-mail; fields 1, 2 and 8 are not shown.
                TextBox_Firma.Text = feld_objekte[0];
                TextBox_Strasse.Text = feld_objekte[3];
                TextBox_Hausnummer.Text = feld_objekte[4];
                TextBox_PLZ.Text = feld_objekte[5];
                TextBox_Ort.Text = feld_objekte[6];
                TextBox_Email.Text = feld_objekte[7];
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Close_Copy_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("Achtung!!!\nmit dieser Aktion sperren Sie Ihre atCrypt Lizenz dauerhaft auf unseren Lizenzserver.\nDer atCrypt läuft dann als Demoversion weiter und die derzeitige Lizenzdatei wird unbrauchbar.\n\nWollen Sie fortfahren?", "atCrypt Lizenz wird gesperrt!", MessageBoxButton.YesNo, MessageBoxImage.Warning); ;
            if (messageBoxResult == MessageBoxResult.Yes)
            {
               
                string result = Class_lizenc_check.lock_licence();
                // Only the exact string "ok" counts as success; any other result, including an
                // empty one, takes the error branch and the application keeps running.
                if (result == "ok")
                {
                    System.Windows.MessageBox.Show("Ihre atCrypt Lizenz wurde erfolgreich auf unserem Lizenzserver gesperrt.\nUm die Lizenz wieder zu entsperren, wenden Sie sich bitte an unseren Support.\n\natCrypt wird jetzt beendet.", "Lizenz erfolgreich gesperrt.", MessageBoxButton.OK, MessageBoxImage.Information);
                    Log.EintragEreignis("atCrypt Lizenz wurde erfolgreich gesperrt.");
                    System.Windows.Application.Current.Shutdown();
                } else{
                    System.Windows.MessageBox.Show("Ihre atCrypt Lizenz konnte nicht gespert werden!.\n\nBitte prüfen Sie Ihre Internetverbindung und wenden sich\nan unseren Support, falls der Fehler weiterhin besteht.", "Lizenz konnte nicht gesperrt werden.", MessageBoxButton.OK, MessageBoxImage.Error);
                     Log.EintragFehler("atCrypt Lizenz konnte nicht gesperrt werden.");
                }

            }
        }

        private void Fenster_Lizenzinformationen_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                // F2 is the only way shown here to make the lock button visible, and nothing here
                // hides it again.
                Button_Lock_Lic.Visibility = System.Windows.Visibility.Visible;
            }
        }

        
    }
}
