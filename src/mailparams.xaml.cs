/*
 * Runs a WPF window that edits the mail settings, sends a test message over SMTP and edits a
 * rich-text signature kept as an RTF file in the settings folder. Each text box and the encryption
 * combo box write their value back to the shared MSMConfig store as soon as they change, and
 * Window_Loaded fills them from that same store. The password is stored only in a shifted form,
 * which Button_Test_Click shifts back before it logs in. The signature editor's toolbar is kept in
 * step with the caret through RichTextBox_SelectionChanged and the Update* helpers, and formatting
 * picked in the combo boxes is applied through ApplyPropertyValueToSelectedText. The result of
 * each test is passed to subscribers through OnChangeStatusMail as "ok" or "fehler".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Security.Permissions;
using System.Windows.Interop;
using Microsoft.Win32;

namespace VeldeFen
{
    /// <summary>
    /// Interaction logic for window_smtp_einstellungen.xaml
    /// </summary>
    public partial class mailparams : Window
    {
        /// <summary>
        /// Callback type for the test result; Button_Test_Click passes "ok" after a sent test mail
        /// and "fehler" after any exception.
        /// </summary>
        public delegate void ChangeStatusMail(String wert);
        /// <summary>
        /// Raised only by Button_Test_Click; with no subscribers the null checks there skip it.
        /// </summary>
        public event ChangeStatusMail OnChangeStatusMail;

        /// <summary>
        /// Field initializers run before the constructor body, so the licence check runs every time
        /// this window is created.
        /// </summary>
        string licensed = Class_lizenc_check.check_licence();

        /// <summary>
        /// Settings store read and written by every handler here; its path is built from the
        /// application base directory, so it does not depend on the current working directory.
        /// </summary>
        ClassMSMSettings MSMConfig = new ClassMSMSettings(Thread.GetDomain().BaseDirectory + @"settings\settings.xml");
        ClassLogFile Log = new ClassLogFile();

        /// <summary>
        /// Plain-text password. It is filled when the password field loses focus and again when the
        /// test shifts the stored value back.
        /// </summary>
        string SMTPPassword = "";
        /// <summary>
        /// Shifted form written to the store, each character code raised by 2.
        /// </summary>
        string password_verschluesselt;
        /// <summary>
        /// Shifted value read back from the store for the test.
        /// </summary>
        string password_verschluesselt_alt;
        /// <summary>
        /// Port parsed from the store for the test; set to 0 when parsing fails.
        /// </summary>
        int SMTPPort;

        public mailparams()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Choices for the font size combo box. Each get builds a new array, and Window_Loaded
        /// binds it once.
        /// </summary>
        public double[] FontSizes
        {
            get
            {
                return new double[]
                {
                    3,4,5,6,6.5,7,7.5,8,8.5,9,9.5,
                    10,10.5,11,11.5,12,12.5,13,13.5,14,15,16,17,18,19,20,22,24,26,28,30,32,34,36,38,40,44,48,52,56,60,64,68,72,76,80,88,
                    96,104,112,120,128,136,144
                };
            }
        }

        /// <summary>
        /// Setting the Text of each box below raises its TextChanged handler, so the loaded values
        /// are written back to the store unchanged.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.EintragEreignis("SMTP Konfiguration -> Konfigurationsformular gestartet");

            ComboBox_fontFamily.ItemsSource = Fonts.SystemFontFamilies;
            ComboBox_fontSize.ItemsSource = FontSizes;

            TextBox_AbsenderName.Text = MSMConfig.GetValue("mail_params", "SMTPName");
            TextBox_AbsenderEmail.Text = MSMConfig.GetValue("mail_params", "SMTPSenderAdress");
            TextBox_SMTPServer.Text = MSMConfig.GetValue("mail_params", "SMTPServerAdress");
            TextBox_SMTPUser.Text = MSMConfig.GetValue("mail_params", "SMTPUser");
            TextBox_SMTPPort.Text = MSMConfig.GetValue("mail_params", "SMTPPort");
            // The attachment name is stored with underscores and shown with spaces;
            // TextBox_Dateiname_Anhang_TextChanged turns them back. For example "Mein_Anhang" is
            // shown as "Mein Anhang".
            string Dateiname_Anhang = MSMConfig.GetValue("mail_params", "Dateiname_Anhang").Replace('_', ' ');
            TextBox_Dateiname_Anhang.Text = Dateiname_Anhang;
            ComboBox_Verschluesselung.Text = MSMConfig.GetValue("mail_params", "SMTPCrypt");

            // Only the exact strings "true" and "false" are handled; any other value leaves the
            // check box as the XAML sets it. A change of IsChecked runs the Checked or Unchecked
            // handler, which writes the value back and enables or disables the signature group.
            string usesignature = MSMConfig.GetValue("mail_params", "UseSignature");
            if (usesignature == "true")
            {
                CheckBox_Signatur.IsChecked = true;
            }
            else if (usesignature == "false")
            {
                CheckBox_Signatur.IsChecked = false;
            }

            // if signaturfile not exist, create an RTF file
            if (!File.Exists(Thread.GetDomain().BaseDirectory + @"settings\signatur.rtf"))
            {
                // Saves the still empty editor as RTF so that the load below, which opens with
                // FileMode.Open and fails on a missing file, always finds a file.
                TextRange documentTextRange = new TextRange(RichTextBox_Signatur.Document.ContentStart, RichTextBox_Signatur.Document.ContentEnd);
                FileStream fileStream = new FileStream(Thread.GetDomain().BaseDirectory + @"settings\signatur.rtf", FileMode.Create);
                documentTextRange.Save(fileStream, DataFormats.Rtf);
                fileStream.Close();
            }

            try
            {
                // Loading replaces the whole editor content with the file's RTF.
                TextRange documentTextRange = new TextRange(RichTextBox_Signatur.Document.ContentStart, RichTextBox_Signatur.Document.ContentEnd);
                using (FileStream fileStream = new FileStream(Thread.GetDomain().BaseDirectory + @"settings\signatur.rtf", FileMode.Open))
                {
                    documentTextRange.Load(fileStream, DataFormats.Rtf);
                }

            }
            catch
            {
                // Any failure to open or read the file ends here, and the editor keeps whatever it
                // held before the load.
                MessageBox.Show("Fehler beim Öffnen der Datei signatur.xaml.\nBitte die Berechtigungen überprüfen.", "Signaturdatei konnte nicht geöffnet werden.", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
        }

        private void FontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try //try was added, because sometimes the AddedItems[0]) was -1, browser give an error 
            {
                // When a combo box selection is cleared, AddedItems is empty and indexing it
                // throws; the empty catch absorbs that. Setting SelectedItem from
                // UpdateSelectedFontFamily also comes through here and applies the same family
                // again.
                FontFamily fontFamily = (FontFamily)e.AddedItems[0];
                ApplyPropertyValueToSelectedText(TextBlock.FontFamilyProperty, fontFamily);
                // Gives focus back to the editor so the user can keep typing after choosing a
                // font.
                RichTextBox_Signatur.Focus();
            }
            catch { }
        }

        private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try //try was added, because sometimes the AddedItems[0]) was -1, browser give an error 
            {
                // UpdateSelectedFontSize sets SelectedValue to null for a mixed selection; that
                // raises this handler with no added item, and the catch handles it.
                ApplyPropertyValueToSelectedText(TextBlock.FontSizeProperty, e.AddedItems[0]);
                RichTextBox_Signatur.Focus();
            }
            catch { }
        }

        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Any caret or selection move enables saving, even if the text has not changed.
            RibbonButton_Save.IsEnabled = true;
            UpdateVisualState();
        }

        /// <summary>
        /// Saving is disabled on enable because nothing is edited yet; the Unchecked handler leaves
        /// the button as it is.
        /// </summary>
        private void CheckBox_Signatur_Checked(object sender, RoutedEventArgs e)
        {
            GroupBox_Signatur.IsEnabled = true;

            // Button_Save disable because there is no unsaved signatures
            RibbonButton_Save.IsEnabled = false;

            MSMConfig.SetValue("mail_params", "UseSignature", "true");
        }

        private void CheckBox_Signatur_Unchecked(object sender, RoutedEventArgs e)
        {
            GroupBox_Signatur.IsEnabled = false;

            MSMConfig.SetValue("mail_params", "UseSignature", "false");
        }

        private void RibbonButton_Image_Click(object sender, RoutedEventArgs e)
        {

            // Stores the picked image in the field; it is null when the dialog is cancelled.
            image = SelectImage();

            if (image != null)
            {
                // Moves to the nearest insertion position so the floater is placed at a valid spot
                // in the document.
                TextPointer Cursorposition = RichTextBox_Signatur.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
                // The Floater constructor that takes a TextPointer inserts itself at that
                // position, so the result is not kept in a variable.
                new Floater(new BlockUIContainer(image), Cursorposition);
            }
        }

        /// <summary>
        /// This handler and the four like it write on every keystroke, so the store always holds
        /// what the boxes show.
        /// </summary>
        private void TextBox_AbsenderName_TextChanged(object sender, TextChangedEventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPName", TextBox_AbsenderName.Text);
        }

        private void TextBox_AbsenderEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPSenderAdress", TextBox_AbsenderEmail.Text);
        }

        private void TextBox_SMTPServer_TextChanged(object sender, TextChangedEventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPServerAdress", TextBox_SMTPServer.Text);
        }

        private void TextBox_SMTPUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPUser", TextBox_SMTPUser.Text);
        }

        private void TextBox_SMTPPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPPort", TextBox_SMTPPort.Text);
        }

        /// <summary>
        /// The value is written when the drop-down closes, not on each selection change.
        /// </summary>
        private void ComboBox_Verschluesselung_DropDownClosed(object sender, EventArgs e)
        {
            MSMConfig.SetValue("mail_params", "SMTPCrypt", ComboBox_Verschluesselung.Text);
        }


        private void RibbonButton_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextRange documentTextRange = new TextRange(RichTextBox_Signatur.Document.ContentStart, RichTextBox_Signatur.Document.ContentEnd);
                // FileMode.Create replaces any earlier signature file.
                using (FileStream fileStream = new FileStream(Thread.GetDomain().BaseDirectory + @"settings\signatur.rtf", FileMode.Create))
                {
                    documentTextRange.Save(fileStream, DataFormats.Rtf);
                }
            }
            catch
            {
                // Any write failure, such as missing rights on the settings folder, leads to this
                // message and the editor keeps its content.
                MessageBox.Show("Fehler beim Schreiben der Signaturdatei.\nBitte die Berechtigungen auf die Daten signatur.xaml im \"settings\" Verzeichnis überprüfen.\n\nBitte atCrypt neu installieren.", "Fehler beim Schreiben der Signaturdatei", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Runs after success and after failure alike, so the button is off until the selection
            // moves again.
            RibbonButton_Save.IsEnabled = false;
        }

        /// <summary>
        /// Shows the password while the mouse button is held; a PasswordChar of '\0' turns masking
        /// off, and the MouseLeftButtonUp handler turns it back on.
        /// </summary>
        private void Image_Passwort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox_SMTPPasswort.PasswordChar = '\0';
        }

        private void Image_Passwort_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBox_SMTPPasswort.PasswordChar = '*';
        }

        /// <summary>
        /// The password box uses BackColor and System.Drawing colors rather than the Background
        /// brushes of the other boxes; entering it resets both the mask and the highlight from a
        /// failed check.
        /// </summary>
        private void TextBox_SMTPPasswort_Enter(object sender, EventArgs e)
        {
            TextBox_SMTPPasswort.PasswordChar = '*';
            TextBox_SMTPPasswort.BackColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// LostFocus bubbles, so this runs whenever any element inside the grid loses focus.
        /// </summary>
        private void Grid_SMTPPasswort_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rebuilt from empty each time so that repeated focus changes do not append to the
            // earlier value.
            password_verschluesselt = "";

            SMTPPassword = TextBox_SMTPPasswort.Text;

            for (int i = 0; i < SMTPPassword.Length; i++)
            {
                // Each character code is raised by 2, for example "abc" becomes "cde"; the test
                // lowers it by 2 again. An empty password stores an empty string, which the test
                // treats as missing.
                password_verschluesselt += (char)(SMTPPassword[i] + 2);
            }
            MSMConfig.SetValue("mail_params", "SMTPPassword", password_verschluesselt);
        }

        private void Button_Test_Click(object sender, RoutedEventArgs e)
        {
            // Collects one line for each empty required field; a non-empty result stops the test
            // and is shown to the user.
            string Pflichtfelder = "";
            bool is_TextBox_AbsenderName_filled = true;
            bool is_TextBox_AbsenderEmail_filled = true;
            bool is_TextBox_SMTPServer_filled = true;
            bool is_TextBox_SMTPUser_filled = true;
            bool is_TextBox_SMTPPasswort_filled = true;
            bool is_TextBox_SMTPPort_filled = true;
            bool is_TextBox_EmpfaengerAddr_filled = true;

            if (TextBox_AbsenderName.Text == "")
            {
                // Plain assignment because this is the first check and the string is still empty.
                Pflichtfelder = "- Absender Name\n";
                is_TextBox_AbsenderName_filled = false;
            }
            if (TextBox_AbsenderEmail.Text == "")
            {
                Pflichtfelder += "- Absender Emailadresse\n";
                is_TextBox_AbsenderEmail_filled = false;
            }
            if (TextBox_SMTPServer.Text == "")
            {
                Pflichtfelder += "- SMTP Server Adresse\n";
                is_TextBox_SMTPServer_filled = false;
            }
            if (TextBox_SMTPUser.Text == "")
            {
                Pflichtfelder += "- SMTP Benutzername\n";
                is_TextBox_SMTPUser_filled = false;
            }
            // The password counts as missing if the box is empty or if nothing was stored yet,
            // which happens until the password grid has lost focus once.
            if (TextBox_SMTPPasswort.Text == "" | MSMConfig.GetValue("mail_params", "SMTPPassword") == "")
            {
                Pflichtfelder += "- SMTP Passwort\n";
                is_TextBox_SMTPPasswort_filled = false;
            }
            if (TextBox_SMTPPort.Text == "")
            {
                Pflichtfelder += "- SMTPPort\n";
                is_TextBox_SMTPPort_filled = false;
            }
            // The placeholder text counts as empty, because it stays in the box until the field
            // gets focus.
            if (TextBox_EmpfaengerAddr.Text == "" | TextBox_EmpfaengerAddr.Text == "Emailadresse Empfänger")
            {
                Pflichtfelder += "- Empfänger Adresse\n";
                is_TextBox_EmpfaengerAddr_filled = false;
            }

            if (Pflichtfelder != "")
            {
                MessageBox.Show("Bitte noch folgende Pflichtfelder ausfüllen:\n\n" + Pflichtfelder, "Eingabe unvollständig!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Marks each missing field; the matching GotFocus handler turns it white again.
                if (is_TextBox_AbsenderName_filled == false)
                    TextBox_AbsenderName.Background = Brushes.Bisque;
                if (is_TextBox_AbsenderEmail_filled == false)
                    TextBox_AbsenderEmail.Background = Brushes.Bisque;
                if (is_TextBox_SMTPServer_filled == false)
                    TextBox_SMTPServer.Background = Brushes.Bisque;
                if (is_TextBox_SMTPUser_filled == false)
                    TextBox_SMTPUser.Background = Brushes.Bisque;
                if (is_TextBox_SMTPPasswort_filled == false)
                    TextBox_SMTPPasswort.BackColor = System.Drawing.Color.Bisque;
                if (is_TextBox_SMTPPort_filled == false)
                    TextBox_SMTPPort.Background = Brushes.Bisque;
                if (is_TextBox_EmpfaengerAddr_filled == false)
                    TextBox_EmpfaengerAddr.Background = Brushes.Bisque;
            }
            else 
            {
                // erstelle ein neues Objekt für den SMTP Client
                SmtpClient emailer = new SmtpClient();
                // erstelle ein neues Objekt für die Nachricht
                MailMessage nachricht = new MailMessage();

                // lese das verschlüsselte Passwort aus dem Einstellungsfile 
                password_verschluesselt_alt = MSMConfig.GetValue("mail_params", "SMTPPassword");

                // entschlüssle das Passwort wieder
                SMTPPassword = "";
                // Reverses the +2 shift done in Grid_SMTPPasswort_LostFocus: "cde" becomes "abc".
                for (int i = 0; i < password_verschluesselt_alt.Length; i++)
                {
                    SMTPPassword += (char)(password_verschluesselt_alt[i] - 2);
                }

                // lese die restlichen Einstellungen 
                string SMTPPort_string = MSMConfig.GetValue("mail_params", "SMTPPort");
                try
                {
                    // Non-numeric or out-of-range text throws; for example "25a" takes the catch
                    // branch below.
                    SMTPPort = Convert.ToInt32(SMTPPort_string);
                }
                // Port 0 is refused below, so the test fails instead of using an old port.
                catch { SMTPPort = 0; }

                // setze die smtp Einstellungen auf SSL
                if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "keinen")
                {
                    // "keinen" turns SSL off and "STARTTLS" turns it on; any other value leaves
                    // the SmtpClient default, which is off.
                    emailer.EnableSsl = false;
                }
                else if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "STARTTLS")
                {
                    emailer.EnableSsl = true;
                    // The callback accepts a server certificate only when there are no policy
                    // errors. It is set on the static ServicePointManager, so it stays in effect
                    // for the whole process after this window closes.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                }


                // Versende eine Testnachricht
                try
                {
                    // The Port setter throws for values of 0 or less, and the catch below reports
                    // that as a failed test.
                    emailer.Port = SMTPPort;
                    emailer.Host = MSMConfig.GetValue("mail_params", "SMTPServerAdress");
                    string SMTPUser = MSMConfig.GetValue("mail_params", "SMTPUser");
                    // The connection settings are read from the store, not the boxes; the
                    // TextChanged handlers keep both the same.
                    emailer.Credentials = new NetworkCredential(SMTPUser, SMTPPassword);

                    // erstelle eine neue "Absender" Adresse
                    MailAddress fromAddress = new MailAddress(MSMConfig.GetValue("mail_params", "SMTPSenderAdress"), MSMConfig.GetValue("mail_params", "SMTPName"));

                    // setze den Absender und Empfänger in die Testnachricht
                    nachricht.From = fromAddress;
                    // Only the recipient is taken straight from the box, because it is never
                    // written to the store.
                    nachricht.To.Add(TextBox_EmpfaengerAddr.Text);

                    // baue die Testnachricht zusammen
                    nachricht.Subject = "Testnachricht aus atCrypt";
                    // The test sends a fixed plain-text subject and body.
                    nachricht.IsBodyHtml = false;
                    nachricht.Body = "Emailversand aus atCrypt erfolgreich!";

                    // versende die Emailnachricht
                    emailer.Send(nachricht);

                    // änderung dem Hauptfenster melden
                    Log.EintragEreignis("SMTP Konfiguration -> SMTP Test erfolgreich");
                    // Subscribers hear "ok" only after Send returned without an exception.
                    if (OnChangeStatusMail != null)
                    {
                        OnChangeStatusMail("ok");
                    }

                    // und fenster schliessen
                    MessageBoxResult result = MessageBox.Show("Testemail an " + MSMConfig.GetValue("mail_params", "SMTPSenderAdress") + " erfolgreich versendet, und Werte erfolgreich gespeichert.\n\nKonfigurationsfenster schliessen und zum Hauptfenster zurückkehren?", "Test Erfolgreich, Werte gespeichert.", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Yes closes the window; No keeps it open with the saved values.
                    if (result == MessageBoxResult.Yes)
                    {
                        Close();
                    }
                }
                catch (System.Exception exp)
                {
                    // Bad addresses, a refused port, failed logins and network errors all end here
                    // with the same message.
                    MessageBox.Show("Der SMTP Test konnte nicht erfolgreich durchgeführt werden!\n\nBitte prüfen Sie ob:\n- alle Verbindungsparameter korrekt eingetragen sind.\n- der Computer mit dem Internet verbunden ist\n\nUm den direkten SMTP Versand benutzen zu können\nmuß der SMTP Test erfolgreich abgeschlossen werden.", "Fehler beim Versand!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // The exception text goes only to the log, not to the user.
                    Log.EintragFehler("SMTP Konfiguration -> SMTP Test nicht erfolgreich! Grund: " + exp.Message);
                    if (OnChangeStatusMail != null)
                    {
                        OnChangeStatusMail("fehler");
                    }
                }
                finally
                {
                    // The finally block runs on success and on failure, including after Close was
                    // called above.
                    nachricht.Dispose();
                    emailer.Dispose();
                }
            }

        }

        /// <summary>
        /// Clears the box only while it still shows its placeholder, so text the user typed is
        /// kept.
        /// </summary>
        private void TextBox_AbsenderName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_AbsenderName.Text == "Angezeigter Name")
                TextBox_AbsenderName.Text = "";

            TextBox_AbsenderName.Background = Brushes.White;
        }

        private void TextBox_AbsenderEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_AbsenderEmail.Text == "Emailadresse Absender")
            {
                TextBox_AbsenderEmail.Text = "";
            }
            TextBox_AbsenderEmail.Background = Brushes.White;
        }

        private void TextBox_SMTPServer_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_SMTPServer.Text == "SMTP Serveradresse")
            {
                TextBox_SMTPServer.Text = "";
            }
            TextBox_SMTPServer.Background = Brushes.White;
        }

        private void TextBox_SMTPUser_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_SMTPUser.Text == "SMTP Benutzer")
            {
                TextBox_SMTPUser.Text = "";
            }
            TextBox_SMTPUser.Background = Brushes.White;
        }

        /// <summary>
        /// The port has no placeholder check.
        /// </summary>
        private void TextBox_SMTPPort_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selected rather than cleared, so typing replaces the port and leaving keeps it.
            TextBox_SMTPPort.SelectAll();
            TextBox_SMTPPort.Background = Brushes.White;
        }

        private void TextBox_EmpfaengerAddr_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_EmpfaengerAddr.Text == "Emailadresse Empfänger")
                TextBox_EmpfaengerAddr.Text = "";

            TextBox_EmpfaengerAddr.Background = Brushes.White;
        }

        /// <summary>
        /// Resets only the highlight; the mask is handled in TextBox_SMTPPasswort_Enter.
        /// </summary>
        private void TextBox_SMTPPasswort_GotFocus(object sender, EventArgs e)
        {
                TextBox_SMTPPasswort.BackColor = System.Drawing.Color.White;
        }



        private void Window_Emailparams_Closed(object sender, EventArgs e)
        {
                // Runs on every close, including through Button_Schliessen_Click and after a
                // successful test.
                Log.EintragEreignis("SMTP Konfiguration -> Konfigurationsformular beendet");
        }


        // image selection
        Image image;
        /// <summary>
        /// The local variable image below hides the field of the same name; the caller stores the
        /// result in the field. Returns null when the dialog is cancelled.
        /// </summary>
        private Image SelectImage()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // A single filter entry covering all three extensions.
            openFileDialog.Filter = "Bilder|*.jpg;*.gif;*.png";

            if (openFileDialog.ShowDialog() == true)
            {
                string imagePath = openFileDialog.FileName;
                // Loads the picked file from its absolute path.
                BitmapImage bitmap = new BitmapImage(new System.Uri(imagePath, System.UriKind.Absolute));

                Image image = new Image();
                image.Source = bitmap;
                // Sizes the element to the bitmap's own width and height so it is shown at its
                // natural size.
                image.Width = bitmap.Width;
                image.Height = bitmap.Height;

                // Every picked image, GIF and PNG included, is encoded again as JPEG and written
                // to settings\image.jpg, replacing the one picked before.
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                BitmapFrame frame = BitmapFrame.Create(bitmap);
                encoder.Frames.Add(frame);
                using (var filestream = File.Create(Thread.GetDomain().BaseDirectory + @"settings\image.jpg"))
                {
                    encoder.Save(filestream);
                }

                return image;
            }
            return null;
        }

        /// <summary>
        /// Brings the toolbar buttons and the two font combo boxes in line with the formatting at
        /// the current selection.
        /// </summary>
        private void UpdateVisualState()
        {
            UpdateToggleButtonState();

            UpdateSelectionListType();
            UpdateSelectedFontFamily();
            UpdateSelectedFontSize();
        }

        /// <summary>
        /// Always applies red, whatever color the selection had.
        /// </summary>
        private void UpdateTextColor()
        {
            RichTextBox_Signatur.Selection.ApplyPropertyValue(TextBlock.ForegroundProperty, Brushes.Red);

        }

        /// <summary>
        /// Each toggle is checked only if the whole selection has exactly that value; the four
        /// alignment buttons are tested one by one against the paragraph alignment.
        /// </summary>
        private void UpdateToggleButtonState()
        {
            UpdateItemCheckedState(RibbonButton_Bold, Inline.FontWeightProperty, FontWeights.Bold);
            UpdateItemCheckedState(RibbonButton_Italic, Inline.FontStyleProperty, FontStyles.Italic);
            UpdateItemCheckedState(RibbonButton_Underline, Inline.TextDecorationsProperty, TextDecorations.Underline);

            UpdateItemCheckedState(RibbonRadioButton_AlignLeft, Block.TextAlignmentProperty, TextAlignment.Left);
            UpdateItemCheckedState(RibbonRadioButton_AlignCenter, Block.TextAlignmentProperty, TextAlignment.Center);
            UpdateItemCheckedState(RibbonRadioButton_AlignRight, Block.TextAlignmentProperty, TextAlignment.Right);
            UpdateItemCheckedState(RibbonRadioButton_AlignJustify, Block.TextAlignmentProperty, TextAlignment.Justify);
        }

        private void UpdateItemCheckedState(System.Windows.Controls.Primitives.ToggleButton button, DependencyProperty formattingProperty, object expectedValue)
        {
            // GetPropertyValue returns UnsetValue when the selection mixes values, for example
            // half bold and half plain, so the button is left unchecked.
            object currentValue = RichTextBox_Signatur.Selection.GetPropertyValue(formattingProperty);
            button.IsChecked = (currentValue != DependencyProperty.UnsetValue) && (currentValue != null) && currentValue.Equals(expectedValue);
        }

        private void UpdateSelectionListType()
        {
            Paragraph startParagraph = RichTextBox_Signatur.Selection.Start.Paragraph;
            Paragraph endParagraph = RichTextBox_Signatur.Selection.End.Paragraph;

            // Both ends of the selection must lie in list items of the same List; otherwise both
            // list buttons are cleared.
            if (startParagraph != null && endParagraph != null &&
                startParagraph.Parent is ListItem &&
                endParagraph.Parent is ListItem &&
                object.ReferenceEquals(((ListItem)startParagraph.Parent).List, ((ListItem)endParagraph.Parent).List))
            {
                TextMarkerStyle markerStyle = ((ListItem)startParagraph.Parent).List.MarkerStyle;
                // Only Disc and Decimal are shown; other marker styles leave both buttons as they
                // were.
                if (markerStyle == TextMarkerStyle.Disc)
                {
                    RibbonRadioButton_Bullets.IsChecked = true;
                }
                else if (markerStyle == TextMarkerStyle.Decimal)
                {
                    RibbonRadioButton_Numbers.IsChecked = true;
                }
            }
            else
            {
                RibbonRadioButton_Bullets.IsChecked = false;
                RibbonRadioButton_Numbers.IsChecked = false;
            }
        }

        private void UpdateSelectedFontFamily()
        {
            object currentValue = RichTextBox_Signatur.Selection.GetPropertyValue(Inline.FontFamilyProperty);
            // A mixed selection returns UnsetValue, and the combo box then keeps its previous
            // font.
            FontFamily currentFont = (currentValue == DependencyProperty.UnsetValue) ? null : (FontFamily)currentValue;

            if (currentFont != null)
            {
                ComboBox_fontFamily.SelectedItem = currentFont;
            }
        }

        private void UpdateSelectedFontSize()
        {
            object currentValue = RichTextBox_Signatur.Selection.GetPropertyValue(Inline.FontSizeProperty);

            // Unlike the font family, a mixed size clears the combo box; this raises
            // FontSize_SelectionChanged with no added item.
            ComboBox_fontSize.SelectedValue = (currentValue == DependencyProperty.UnsetValue) ? null : currentValue;
        }

        private void ApplyPropertyValueToSelectedText(DependencyProperty formattingProperty, object value)
        {
            // A null value is ignored, so clearing a combo box changes no formatting.
            if (value == null)
                return;

            RichTextBox_Signatur.Selection.ApplyPropertyValue(formattingProperty, value);
        }

        /// <summary>
        /// Closing raises the Closed handler, which writes the log entry.
        /// </summary>
        private void Button_Schliessen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RibbonButton_TextColor_Click(object sender, RoutedEventArgs e)
        {

        }

        private void TextBox_Dateiname_Anhang_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Spaces become underscores before storing, the reverse of the step in Window_Loaded.
            string Dateiname_Anhang = TextBox_Dateiname_Anhang.Text.Replace(' ', '_');
            MSMConfig.SetValue("mail_params", "Dateiname_Anhang", Dateiname_Anhang);
        }

        private void TextBox_Dateiname_Anhang_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
