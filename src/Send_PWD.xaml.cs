/*
 * Shows a contact's recipient, sender and password and, on send, passes them as an HTML mail to
 * the Window_email_senden_PWD dialog. The caller sets the three properties before the window is
 * shown. Fenster_Send_PWD_Loaded copies them into the text boxes. The mail itself is built from
 * the properties, not from the boxes.
 */
using System.Net;
using System.Windows;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Send_PWD.xaml: sendet das Passwort eines Kontaktes per Email.
    /// </summary>
    public partial class Send_PWD : Window
    {
        // Vom Aufrufer vor ShowDialog gesetzt
        public string empfaenger { get; set; }
        public string absender { get; set; }
        public string passwort { get; set; }

        public Send_PWD()
        {
            InitializeComponent();
        }

        private void Fenster_Send_PWD_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox_Empfaenger.Text = empfaenger;
            TextBox_Absender.Text = absender;
            TextBox_Passwort.Text = passwort;
        }

        private void Button_Senden_Click(object sender, RoutedEventArgs e)
        {
            // Versand über das Sendefenster für Passwortmails
            Window_email_senden_PWD Send_Dia = new Window_email_senden_PWD();
            Send_Dia.An = empfaenger;
            Send_Dia.Betreff_PWD = "atCrypt Passwort von " + absender;
            // Sender and password are HTML-encoded so that characters such as < or & appear as
            // text, not markup. For example, "A&B" is inserted as "A&amp;B".
            Send_Dia.Mail_PWD = "<font size=\"1\">Guten Tag,<br><br>" + WebUtility.HtmlEncode(absender) + " sendet Ihnen verschlüsselte Anhänge per Email.<br>Um diese Anhänge zu entschlüsseln, benutzen Sie bitte das folgende Passwort:<br><b>" + WebUtility.HtmlEncode(passwort) + "</b></font>";
            Send_Dia.ShowDialog();
            // Any OutputParam other than exactly "OK" counts as a failure. The window closes
            // either way, after the message when sending failed.
            if (Send_Dia.OutputParam != "OK")
            {
                MessageBox.Show("Das Passwort konnte nicht versendet werden!\n\nBitte überprüfen Sie Ihre SMTP Einstellungen und das Application Log auf Fehlermeldungen.", "Passwort nicht versendet!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            Close();
        }

        private void Button_Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
