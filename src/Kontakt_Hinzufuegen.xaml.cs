/*
 * A window for adding a contact or editing a stored one. A contact has a display name, an address,
 * a password, attachment options (self-extracting, rename, ZIP) and a mail-sending flag. An empty
 * address passed to the constructor opens a new contact. Any other address makes Kontakt_Loaded
 * fill the form from ClassKontakt.GetContact and switch to edit mode. The check-box handlers copy
 * their state into bool fields, and the save handler passes those fields to
 * ClassKontakt.CreateContact or ModifyContact after validation. Send Now opens the Send_PWD
 * dialog, saving the contact first if no record exists yet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace VeldeFen
{
    public partial class Kontakt_Hinzufuegen : Window
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the licence check is called each
        /// time a window of this type is created, before InitializeComponent.
        /// </summary>
        private string licensed = Class_lizenc_check.check_licence();
        /// <summary>
        /// The four flags below mirror check boxes through their Checked and Unchecked handlers.
        /// They are passed after the password to CreateContact and ModifyContact in this order:
        /// senden_per_mail, sfx, rename, zip.
        /// </summary>
        private bool senden_per_mail = false;
        private bool sfx = false;
        private bool rename = false;
        private bool zip = false;
        /// <summary>
        /// Set to true in Kontakt_Loaded when the window was opened with an address. Save then
        /// updates a contact that CreateContact reports as present without asking first, and the
        /// Send Now button can only be enabled while it is true.
        /// </summary>
        private bool modify = false;
        
        /// <summary>
        /// The settings file is looked up under the application's base directory, not the working
        /// directory. Save reads app_params/password_komplex from it, and sending reads
        /// mail_params/SMTPName.
        /// </summary>
        private ClassMSMSettings MSMConfig = new ClassMSMSettings(System.AppDomain.CurrentDomain.BaseDirectory + @"settings\settings.xml");
        private ClassLogFile Log = new ClassLogFile();

        /// <summary>
        /// The address passed in by the opener. An empty string means a new contact; any other
        /// value makes Kontakt_Loaded load that contact for editing.
        /// </summary>
        private string ist_mail;
        /// <summary>
        /// Only stores the address; the form is filled later in Kontakt_Loaded.
        /// </summary>
        public Kontakt_Hinzufuegen(string mail) {
            InitializeComponent();
            ist_mail = mail;

        }

        /// <summary>
        /// Closes without saving and without raising OnChangeStatusListe.
        /// </summary>
        private void Button_Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Listeners receive a single string; the only value this window sends is "ok".
        /// </summary>
        public delegate void ChangeStatusListe(string wert);
        public event ChangeStatusListe OnChangeStatusListe;

        private mailparams.ChangeStatusMail _OnAuswahlKontakt;
        /// <summary>
        /// A plain pass-through for a delegate of type mailparams.ChangeStatusMail; the getter
        /// returns whatever the setter last stored, and null until it is set.
        /// </summary>
        public mailparams.ChangeStatusMail OnAuswahlKontakt
        {
            get { return _OnAuswahlKontakt; }
            set { _OnAuswahlKontakt = value; }
        }

        /// <summary>
        /// Any edit of the name re-enables saving; the other text boxes and check boxes below do
        /// the same.
        /// </summary>
        private void TextBox_AngezeigterName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
        }

        private void TextBox_Emailadresse_TextChanged(object sender, TextChangedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
        }

        /// <summary>
        /// In edit mode Kontakt_Loaded sets modify before filling in the password, so loading a
        /// record with a password enables Send Now. Clearing the box, as after declining a weak
        /// password, disables it again. In a new-contact window modify stays false, so this handler
        /// never enables the button.
        /// </summary>
        private void TextBox_Passwort_TextChanged(object sender, TextChangedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            if (TextBox_Passwort.Text != "" && modify)
            {
                Button_Send_Now.IsEnabled = true;
            }
            else
            {
                Button_Send_Now.IsEnabled = false;
            }
        }

        /// <summary>
        /// Tracks the mail-sending option that is passed to CreateContact and ModifyContact as
        /// senden_per_mail.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            senden_per_mail = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            senden_per_mail = false;
        }

        /// <summary>
        /// Renaming is offered only together with the self-extracting format. Clearing this box
        /// disables and unchecks the rename box; if that box was checked, this runs
        /// CheckBox_Umbenennen_Unchecked, which clears rename.
        /// </summary>
        private void CheckBox_Selbstentpackend_Unchecked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;            
            CheckBox_Umbenennen.IsEnabled = false;
            CheckBox_Umbenennen.IsChecked = false;
            sfx = false;
        }

        /// <summary>
        /// Picking a format resolves the missing-format error, so this resets the three format
        /// boxes from the Bisque highlight that a failed save applies.
        /// </summary>
        private void CheckBox_Selbstentpackend_Checked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            CheckBox_Umbenennen.IsEnabled = true;
            CheckBox_Umbenennen.Background = Brushes.White;
            CheckBox_ZIP_Archiv.Background = Brushes.White;
            CheckBox_Selbstentpackend.Background = Brushes.White;
            sfx = true;
        }

        /// <summary>
        /// Clears the format highlight in the same way as the other two Checked handlers.
        /// </summary>
        private void CheckBox_Umbenennen_Checked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            CheckBox_Umbenennen.Background = Brushes.White;
            CheckBox_ZIP_Archiv.Background = Brushes.White;
            CheckBox_Selbstentpackend.Background = Brushes.White;
            rename = true;
        }

        private void CheckBox_Umbenennen_Unchecked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            rename = false;
        }

        private void CheckBox_ZIP_Archiv_Unchecked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            zip = false;
        }

        private void CheckBox_ZIP_Archiv_Checked(object sender, RoutedEventArgs e)
        {
            Button_Speichern.IsEnabled = true;
            CheckBox_Umbenennen.Background = Brushes.White;
            CheckBox_ZIP_Archiv.Background = Brushes.White;
            CheckBox_Selbstentpackend.Background = Brushes.White;
            zip = true;
        }

        /// <summary>
        /// Validation runs in three stages, and each can stop the save: required fields, forbidden
        /// characters in the password, then password complexity. For example, an empty name with no
        /// format box checked gives the list "- Angezeigter Name\n- Format Anhang", one message,
        /// and Bisque on the name box and all three format boxes; nothing is stored. Only after
        /// every check passes does CreateContact run, and its return value decides what happens
        /// next.
        /// </summary>
        private void Button_Speichern_Click(object sender, RoutedEventArgs e)
        {
            string wichtige_fehlende_felder = "";
            bool name_ok = true;
            bool mail_ok = true;
            bool pw_ok = true;
            bool text_ok = true;

            // The complexity rule is switched off only when the setting is exactly "false"; a
            // missing or different value keeps the result of ValidatePassword.
            bool pw_komplex = Class_Passwort.ValidatePassword(TextBox_Passwort.Text);
            if (MSMConfig.GetValue("app_params", "password_komplex") == "false") pw_komplex = true;

            if (TextBox_AngezeigterName.Text == "")
            {
                wichtige_fehlende_felder += "- Angezeigter Name\n";
                name_ok = false;
            }

            if (TextBox_Emailadresse.Text == "")
            {
                wichtige_fehlende_felder += "- Emailadresse\n";
                mail_ok = false;
            }

            if (TextBox_Passwort.Text == "")
            {
                wichtige_fehlende_felder += "- Passwort\n";
                pw_ok = false;
            }

            // The rename box alone does not count as a format; ZIP or self-extracting must be
            // checked. IsChecked is a nullable bool, so an indeterminate box does not compare
            // equal to false and counts as checked.
            if (CheckBox_ZIP_Archiv.IsChecked == false && CheckBox_Selbstentpackend.IsChecked == false)
            {
                // This entry gets no trailing newline because it is always the last one appended.
                wichtige_fehlende_felder += "- Format Anhang";
                text_ok = false;
            }            

            // A non-empty list means at least one required input is missing. MessageBox.Show is
            // modal, so the flagged controls are highlighted only after the message is closed.
            if (wichtige_fehlende_felder != "")
            {
                MessageBox.Show("Bitte noch folgende Pflichtfelder ausfüllen:\n\n" + wichtige_fehlende_felder, "Eingabe unvollständig!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (name_ok == false) TextBox_AngezeigterName.Background = Brushes.Bisque;
                if (mail_ok == false) TextBox_Emailadresse.Background = Brushes.Bisque;
                if (pw_ok == false) TextBox_Passwort.Background = Brushes.Bisque;
                if (text_ok == false)
                {
                    CheckBox_ZIP_Archiv.Background = Brushes.Bisque;
                    CheckBox_Selbstentpackend.Background = Brushes.Bisque;
                    CheckBox_Umbenennen.Background = Brushes.Bisque;
                }
            } 
            else
            {
                // Checked only once all required fields are filled. A password containing a double
                // quote, # or ; is refused, nothing is stored, and the complexity question is not
                // shown.
                if (TextBox_Passwort.Text.IndexOf("\"") != -1 || TextBox_Passwort.Text.IndexOf("#") != -1 || TextBox_Passwort.Text.IndexOf(";") != -1)  //prüfung der Sonderzeichen
                {
                    MessageBox.Show("Unerlaubte Zeichen im Passwort entdeckt!\nDie Sonderzeichen (\" # ;) können im Passwort nicht verwendet werden.\n\nBitte tragen Sie ein anderes Passwort ein,\noder lassen Sie eines durch atCrypt generieren.", "Unerlaubte Zeichen im Passwort", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    TextBox_Passwort.Background = Brushes.Bisque;
                }                
                else {
                    // For a weak password, Yes clears the box so the user can enter or generate
                    // another, and nothing is stored. No stores the contact with the weak
                    // password, using the same result handling as the complex-password branch
                    // below.
                    if (pw_komplex == false)
                    {
                        MessageBoxResult pw_unkomplex_popup = MessageBox.Show("Das Kennwort entspricht nicht der atCrypt Komplexitätsrichtlinie!\n\nDas Kennwort sollte mindestens 12 Zeichen lang sein und bestehen aus:\n- mindestens einem Großbuchstaben\n- mindestens einem Kleinbuchstaben\n- mindestens einer Zahl.\n\nAchtung:\ndie Sonderzeichen \" ; und # dürfen nicht enthalten sein!\n\nWollen Sie ein neues, sicheres Passwort verwenden?", "Kennwortkomplexität nicht ausreichend!", MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (pw_unkomplex_popup == MessageBoxResult.Yes)
                        {
                            TextBox_Passwort.Text = "";
                            TextBox_Passwort.Background = Brushes.Bisque;
                        }
                        else if (pw_unkomplex_popup == MessageBoxResult.No)
                        {
                            // The branches below read the result this way: the entered address
                            // means that address is already in the list, "ok" means the contact
                            // was saved, and "fehler" means saving failed. Any other return value
                            // shows no message and leaves the window open.
                            string rc_create_kontakt = ClassKontakt.CreateContact(TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                            // In a window opened for a new contact, the user is asked before the
                            // existing entry is updated; answering No leaves the window open and
                            // calls no update.
                            if (rc_create_kontakt == TextBox_Emailadresse.Text && modify == false)
                            {
                                MessageBoxResult is_kontakt_in_table_popup = MessageBox.Show("Die Emailadresse\n\n- " + TextBox_Emailadresse.Text + "\n\nist bereits in der Kontaktliste vorhanden!\nSoll der Kontakt  aktualisiert werden?", "Kontakt aktualisieren?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (is_kontakt_in_table_popup == MessageBoxResult.Yes)
                                {
                                    string rc_modify_kontakt = ClassKontakt.ModifyContact(rc_create_kontakt, TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                                    // On a failed update the window stays open, so the input can
                                    // be corrected and saved again.
                                    if (rc_modify_kontakt == "ok")
                                    {
                                        MessageBox.Show("Kontakt erfolgreich aktualisiert.", "atCrypt - Kontakt aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Close();
                                    }
                                    else
                                    {
                                        MessageBox.Show("Kontakt konnte nicht aktualisiert werden!\nBitte das atCrypt Log auf Fehler prüfen.", "atCrypt - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }

                            }
                            else if (rc_create_kontakt == TextBox_Emailadresse.Text && modify == true)
                            {
                                // In a window opened for editing, the update runs without a
                                // question for whatever address CreateContact reports as present,
                                // which need not be the address the window was opened with.
                                string rc_modify_kontakt = ClassKontakt.ModifyContact(rc_create_kontakt, TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                                if (rc_modify_kontakt == "ok")
                                {
                                    MessageBox.Show("Kontakt erfolgreich aktualisiert.", "atCrypt - Kontakt aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    Close();
                                }
                                else
                                {
                                    MessageBox.Show("Kontakt konnte nicht aktualisiert werden!\nBitte das atCrypt Log auf Fehler prüfen.", "atCrypt - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            else if (rc_create_kontakt == "ok")
                            {
                                MessageBox.Show("Der Kontakt\n\n- " + TextBox_AngezeigterName.Text + "\n- " + TextBox_Emailadresse.Text + "\n\nwurde erfolgreich gespeichert.", "Kontakt gespeichert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                Close();
                            }
                            else if (rc_create_kontakt == "fehler")
                            {
                                MessageBox.Show("Es ist ein Fehler während des Speicherns des Kontaktes\n\n- " + TextBox_AngezeigterName.Text + "\n\naufgetreten!\nBitte überprüfen Sie das atCrypt applikation-log auf Fehler.", "Fehler während des Speicherns", MessageBoxButton.OK, MessageBoxImage.Error);
                                // The window also closes on a storage error, so the entered data
                                // is not kept in the form.
                                Close();
                            }
                        }
                    }
                    else if (pw_komplex == true)
                    {
                        // Same result handling as the weak-password No branch, apart from the
                        // product name in the update messages.
                        string rc_create_kontakt = ClassKontakt.CreateContact(TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                        if (rc_create_kontakt == TextBox_Emailadresse.Text && modify == false)
                        {
                            MessageBoxResult is_kontakt_in_table_popup = MessageBox.Show("Die Emailadresse\n\n- " + TextBox_Emailadresse.Text + "\n\nist bereits in der Kontaktliste vorhanden!\nSoll der Kontakt  aktualisiert werden?", "Kontakt aktualisieren?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (is_kontakt_in_table_popup == MessageBoxResult.Yes)
                            {
                                string rc_modify_kontakt = ClassKontakt.ModifyContact(rc_create_kontakt, TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                                if (rc_modify_kontakt == "ok")
                                {
                                    MessageBox.Show("Kontakt erfolgreich aktualisiert.", "MSM - Kontakt aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    Close();
                                }
                                else
                                {
                                    MessageBox.Show("Kontakt konnte nicht aktualisiert werden!\nBitte das MSM Log auf Fehler prüfen.", "MSM - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }

                        }
                        else if (rc_create_kontakt == TextBox_Emailadresse.Text && modify == true)
                        {
                            string rc_modify_kontakt = ClassKontakt.ModifyContact(rc_create_kontakt, TextBox_AngezeigterName.Text, TextBox_Emailadresse.Text, TextBox_Passwort.Text, senden_per_mail, sfx, rename, zip);
                            if (rc_modify_kontakt == "ok")
                            {
                                MessageBox.Show("Kontakt erfolgreich aktualisiert.", "MSM - Kontakt aktualisiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                Close();
                            }
                            else
                            {
                                MessageBox.Show("Kontakt konnte nicht aktualisiert werden!\nBitte das MSM Log auf Fehler prüfen.", "MSM - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else if (rc_create_kontakt == "ok")
                        {
                            MessageBox.Show("Der Kontakt\n\n- " + TextBox_AngezeigterName.Text + "\n- " + TextBox_Emailadresse.Text + "\n\nwurde erfolgreich gespeichert.", "Kontakt gespeichert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Close();
                        }
                        else if (rc_create_kontakt == "fehler")
                        {
                            MessageBox.Show("Es ist ein Fehler während des Speicherns des Kontaktes\n\n- " + TextBox_AngezeigterName.Text + "\n\naufgetreten!\nBitte überprüfen Sie das atCrypt applikation-log auf Fehler.", "Fehler während des Speicherns", MessageBoxButton.OK, MessageBoxImage.Error);
                            Close();
                        }
                    }
                }

            }
            // Reached on every path through this handler, including failed validation and after
            // Close(). The opener is therefore notified even when nothing was stored.
            OnChangeStatusListe("ok");
        }        

        /// <summary>
        /// Clears the Bisque highlight once the caret or selection moves in the box, for example
        /// when the user clicks into it after a failed save.
        /// </summary>
        private void TextBox_AngezeigterName_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox_AngezeigterName.Background = Brushes.White;
        }

        private void TextBox_Emailadresse_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox_Emailadresse.Background = Brushes.White;
        }

        private void TextBox_Passwort_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox_Passwort.Background = Brushes.White;
        }

        private void Kontakt_Loaded(object sender, RoutedEventArgs e)
        {
            // modify is set even when no record is found, so save and Send Now still behave as in
            // edit mode.
            if (ist_mail != "")
            {
                modify = true;
                string daten = ClassKontakt.GetContact(ist_mail);
                
                // "fehler" means the contacts file could not be read; the form then stays empty.
                if (daten != "" && daten != "fehler")
                {
                    // GetContact returns one record split on ';' as name;password;sfx;zip;rename,
                    // with "true" marking a set flag. The address is not in the record and is
                    // taken from ist_mail. Name and password come masked, so a ';' inside them
                    // does not shift the later fields.
                    string[] field = daten.Split(';');
                    // Uri.UnescapeDataString turns percent escapes back into characters; for
                    // example, "a%3Bb" becomes "a;b".
                    TextBox_AngezeigterName.Text = Uri.UnescapeDataString(field[0]);
                    TextBox_Emailadresse.Text = ist_mail;
                    TextBox_Passwort.Text = Uri.UnescapeDataString(field[1]);
                    // The fields sfx, zip and rename are set by the Checked handlers that fire when
                    // IsChecked changes from false to true.
                    if (field[2] == "true")
                    {
                        // The Checked handler runs only if the value actually changes, so the
                        // rename box is also enabled or disabled here to match the loaded value in
                        // both cases.
                        CheckBox_Selbstentpackend.IsChecked = true;
                        CheckBox_Umbenennen.IsEnabled = true;
                    }
                    else
                    {
                        CheckBox_Selbstentpackend.IsChecked = false;
                        CheckBox_Umbenennen.IsEnabled = false;
                    }
                    if (field[3] == "true") CheckBox_ZIP_Archiv.IsChecked = true;
                    else CheckBox_ZIP_Archiv.IsChecked = false;
                    // The rename box is set after the self-extracting box, so an unchecking of the
                    // rename box by CheckBox_Selbstentpackend_Unchecked above cannot undo the
                    // loaded value.
                    if (field[4] == "true") CheckBox_Umbenennen.IsChecked = true;
                    else CheckBox_Umbenennen.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Setting Text raises TextChanged, which enables saving and, in edit mode, Send Now. The
        /// generated password is not stored until the contact is saved.
        /// </summary>
        private void Button_GeneratePassword_Click(object sender, RoutedEventArgs e)
        {
            TextBox_Passwort.Text = Class_Passwort.Passwort();
        }

        private void Button_Send_Now_Click(object sender, RoutedEventArgs e)
        {
            // A record for the entered address means the contact is already stored, so the
            // password can be sent for it. Nothing is stored here.
            string rc_get_kontakt = ClassKontakt.GetContact(TextBox_Emailadresse.Text);
            // Both an empty answer and "fehler" are treated as meaning no contact is stored.
            if (rc_get_kontakt != "" && rc_get_kontakt != "fehler")
            {
                // ShowDialog blocks until the send dialog is closed. The sender comes from
                // mail_params/SMTPName, and the password is the one in the box, which can differ
                // from the stored one if it was edited after saving.
                Send_PWD SendPWD = new Send_PWD();
                SendPWD.empfaenger = TextBox_Emailadresse.Text;
                SendPWD.absender = MSMConfig.GetValue("mail_params", "SMTPName");
                SendPWD.passwort = TextBox_Passwort.Text;
                SendPWD.ShowDialog();
            }
            else
            {
                // Answering No leaves everything as it is.
                MessageBoxResult SaveNSendPWD = MessageBox.Show("Der Kontakt wurde noch nicht gespeichert!\nSoll der Kontakt jetzt gespeichert\nund das Passwort jetzt versendet werden?", "Kontakt speichern?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (SaveNSendPWD == MessageBoxResult.Yes)
                {
                    // This runs the full save path, including validation, its message boxes and
                    // OnChangeStatusListe. The password is sent only if the contact is stored
                    // afterwards with the entered password.
                    Button_Speichern_Click(sender, new RoutedEventArgs());
                    string[] gespeichert = ClassKontakt.GetContact(TextBox_Emailadresse.Text).Split(';');
                    // Ends without sending when the record is missing or has fewer than five
                    // fields, when its password differs from the box, or when the box is empty.
                    // For example, answering Yes to the weak-password question clears the box, so
                    // the handler stops here.
                    if (gespeichert.Length < 5 || Uri.UnescapeDataString(gespeichert[1]) != TextBox_Passwort.Text || TextBox_Passwort.Text == "") return;
                    Send_PWD SendPWD = new Send_PWD();
                    SendPWD.empfaenger = TextBox_Emailadresse.Text;
                    SendPWD.absender = MSMConfig.GetValue("mail_params", "SMTPName");
                    SendPWD.passwort = TextBox_Passwort.Text;
                    SendPWD.ShowDialog();
                }
            }
        }
    }
}
