/*
 * Checks that the subject and message are filled in, then sends them through the Window1 dialog to
 * the fixed support address. The outcome is reported to the user and written to the application
 * log. Missing fields are shaded Bisque, and the SelectionChanged handlers turn them white again
 * once the user works in them. Only a successful send closes the window; on failure it stays open
 * with the text intact for another attempt.
 */
using System.Net;
using System.Windows;
using System.Windows.Media;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für WindowSupportanfrage.xaml: sendet eine Supportanfrage über das
    /// eingestellte SMTP-Konto.
    /// </summary>
    public partial class WindowSupportanfrage : Window
    {
        private string Supportadresse = "support@product-site.example";
        /// <summary>
        /// Receives the success event and the failure reason.
        /// </summary>
        ClassLogFile Log = new ClassLogFile();

        public WindowSupportanfrage()
        {
            InitializeComponent();
        }

        private void Button_Senden_Click(object sender, RoutedEventArgs e)
        {
            // Prüfe Pflichtfelder auf ausgefüllt sein.
            string err_message = "";
            // A field counts as missing only when it is exactly empty, so text made only of spaces
            // passes.
            if (TextBox_Betreff.Text == "") { err_message += "- Betreff\n"; TextBox_Betreff.Background = Brushes.Bisque; }
            if (TextBox_Nachricht.Text == "") { err_message += "- Nachricht\n"; TextBox_Nachricht.Background = Brushes.Bisque; }
            // Both fields are checked before the single message, so the user sees every missing
            // field at once.
            if (err_message != "")
            {
                MessageBox.Show("Bitte noch folgende Pflichtfelder ausfüllen:\n\n" + err_message, "Eingabe unvollständig!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Versand über das Sendefenster
            Window1 Send_Dia = new Window1();
            Send_Dia.An = Supportadresse;
            Send_Dia.CC = "";
            Send_Dia.Betreff = "Supportanfrage: " + TextBox_Betreff.Text;
            // Encoding comes before the line-break replacement so the inserted tags are not
            // escaped. For example, "a<b\nc" becomes "a&lt;b<br>c".
            Send_Dia.Mail = WebUtility.HtmlEncode(TextBox_Nachricht.Text).Replace("\n", "<br>");
            Send_Dia.ShowDialog();

            // Only the exact string "OK" counts as success. Any other OutputParam is written to
            // the log as the cause.
            if (Send_Dia.OutputParam == "OK")
            {
                MessageBox.Show("Ihre Supportanfrage wurde erfolgreich versendet.", "Supportanfrage versendet", MessageBoxButton.OK, MessageBoxImage.Information);
                Log.EintragEreignis("Supportanfrage erfolgreich versendet.");
                Close();
            }
            else
            {
                MessageBox.Show("Die Supportanfrage konnte nicht versendet werden!\n\nBitte überprüfen Sie Ihre SMTP Einstellungen und das Application Log auf Fehlermeldungen.", "Supportanfrage nicht versendet!", MessageBoxButton.OK, MessageBoxImage.Hand);
                Log.EintragFehler("Supportanfrage konnte nicht versendet werden. Ursache: " + Send_Dia.OutputParam);
            }
        }

        private void Button_Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_Betreff_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Also fires on caret moves, so clicking into the field is enough to clear the
            // highlight.
            TextBox_Betreff.Background = Brushes.White;
        }

        private void TextBox_Nachricht_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox_Nachricht.Background = Brushes.White;
        }
    }
}
