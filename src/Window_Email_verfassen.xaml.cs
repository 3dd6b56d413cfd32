/*
 * Runs a WPF mail-composition window: the user writes a formatted body, picks recipients, password
 * and attachment format, and the bundled 7z.exe encrypts the contents of the configured attachment
 * folder into the temp folder. The settings value "mailsend" picks the route: "SMTP" converts the
 * body to HTML and hands it to the Window1 send dialog, while "MAPI" passes plain text and every
 * file in temp to the local mail client. The Send button empties temp and checks the password
 * before Send_Mail runs. Send_Mail closes the window and leaves "OK" or "Fehler" in OutputParam.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using IWshRuntimeLibrary;               // zum Erstellen von Verknüpfungen / Shortcuts in c#
using MarkupConverter;
using Microsoft.Win32;
using ZipFile = System.IO.Compression.ZipFile;


namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Window_Email_verfassen.xaml
    /// </summary>
    public partial class Window3 : Window
    {
        /// <summary>
        /// Created in the constructor and used only by the SMTP branch of Send_Mail, which turns
        /// the editor's RTF into the HTML mail body.
        /// </summary>
        private readonly IMarkupConverter markupConverter;
        /// <summary>
        /// Receives event and error entries from the Send path and from Send_Mail; the per-mail
        /// send report goes to class_Sendebericht instead.
        /// </summary>
        private ClassLogFile Log = new ClassLogFile();

        private string password_verschluesselt_alt;
        private string SMTPPassword;
        private int SMTPPort;
        /// <summary>
        /// Evaluated once, when the window object is created. The exact string "false" marks the
        /// demo mode. Any other value is treated as licensed and is split at ';' in the Loaded
        /// handler, where its first part names the licensee.
        /// </summary>
        string licensed = Class_lizenc_check.check_licence();

        /// <summary>
        /// HTML footer appended last to every SMTP mail body and to the optional password mail. The
        /// Loaded handler overwrites it, so this initial text only applies if Send_Mail were
        /// reached before Loaded.
        /// </summary>
        private string LastString = "<br><hr><font size=\"4\">atCrypt Demoversion</font><br><font size =\"2\">Diese Email wurde mit der Demoversion vom atCrypt generiert und versendet.<br>atCrypt ist für den <b>privaten Bereich</b> kostenlos.<br><br>Informationen zum atCrypt finden Sie auf unserer Homepage.<br><a href=\"https://www.homepage.example\">https://www.homepage.example</a></font>";

        /// <summary>
        /// Every configuration read in this window goes through GetValue(section, key), and the
        /// returned strings are compared literally, e.g. "SMTP", "MAPI", "true", "false".
        /// </summary>
        private ClassMSMSettings MSMConfig = new ClassMSMSettings(AppDomain.CurrentDomain.BaseDirectory + @"settings" + @"\" + "settings.xml");
        /// <summary>
        /// Same folder that Send_Mail writes to through the relative path "temp\\", because 7z runs
        /// with install_dir as its working directory and install_dir is the same base directory.
        /// </summary>
        private string TEMP_dir = AppDomain.CurrentDomain.BaseDirectory + @"temp\";

        private object dummyNode = null;
        private string workin = AppDomain.CurrentDomain.BaseDirectory;         //Arbeitsverzeichnis
        private string install_dir = AppDomain.CurrentDomain.BaseDirectory;


        /// <summary>
        /// Result for the caller: "OK" after a successful send or handover, "Fehler" after cancel
        /// or failure. Closing through the Versandbox path or the window frame leaves it unset.
        /// </summary>
        public string OutputParam { get; private set; }

        /// <summary>
        /// Set only by the MAPI branch of Send_Mail, true on a successful handover and false
        /// otherwise.
        /// </summary>
        bool mailversand_ok = false;

        public Window3()
        {
            InitializeComponent();
            // Created after InitializeComponent; nothing in the constructor depends on the order,
            // since the converter is first used in Send_Mail.
            markupConverter = new MarkupConverter.MarkupConverter();
        }

        /// <summary>
        /// The sizes to use for the Font Size list.
        /// </summary>
        public double[] FontSizes
        {
            // Builds a new array on every read. The Loaded handler reads it once for the size
            // combo box.
            get
            {
                // Values are point sizes as WPF doubles. UpdateSelectedFontSize can highlight an
                // entry only when the selection's size equals one of these values, e.g. 12 matches
                // but 12.25 does not.
                return new double[]
                {
                    3,  4,  5,  6,  6.5,  7,  7.5,  8,  8.5, 9, 9.5,
                    10, 10.5, 11, 11.5, 12, 12.5, 13, 13.5, 14, 15,
                    16, 17, 18, 19, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 44,
                    48, 52, 56, 60, 64, 68, 72, 76, 80, 88, 96, 104, 112, 120, 128, 136, 144
                };
            }
        }

        #region Serviceroutinen / XAML

        /// <summary>
        /// Ein paar Serviceroutinen beim Laden des Fensters
        /// </summary>
        private void Window_Email_verfassen_Loaded(object sender, RoutedEventArgs e)
        {

            //Versions / Lizenzdaten in Emailfußzeile setzen.
            if (licensed != "false")
            {
                // Version text shown in the licensed footer; an absent key simply yields whatever
                // GetValue returns.
                string version = MSMConfig.GetValue("app_params", "version");
                //Lizenznehmer aus licensed nehmen.
                string[] Temp_array = licensed.Split(';');
                // Licensee is the part before the first ';'. For licensed = "A;B" the footer shows
                // "A"; a string with no ';' is used whole.
                LastString = "<br><hr><font size=\"1\">atCrypt Version " + version + " lizensiert für:<br><b>" + Temp_array[0] + "</b><br><a href=\"https://www.homepage.example\">https://www.homepage.example</a><br></font>";
            }
            else //Demo Hinweis
            {
                // Demo footer, identical to the field initializer, so a demo user always gets the
                // advertising block appended.
                LastString = "<br><hr><font size=\"4\">atCrypt Demoversion</font><br><font size =\"2\">Diese Email wurde mit der Demoversion vom atCrypt generiert und versendet.<br>atCrypt ist für den <b>privaten Bereich</b> kostenlos.<br><br>Informationen zum atCrypt finden Sie auf unserer Homepage.<br><a href=\"https://www.homepage.example\">https://www.homepage.example</a></font>";
            }

            // Checkboxen anpassen, wenn SMTP nicht aktiv ist.
            string mailv = MSMConfig.GetValue("app_params", "mailsend");
            // Any value other than exactly "SMTP", including "MAPI" or a missing key, disables the
            // password-mail option, because only the SMTP branch of Send_Mail reads
            // CheckBox_2Mail.
            if (mailv != "SMTP")
            {
                // Only disables the box; its checked state is left as it is.
                CheckBox_2Mail.IsEnabled = false;
                // Title only reflects the setting; the route actually taken is decided again in
                // Send_Mail.
                Window_Email_verfassen.Title = "atCrypt Emailversand über MAPI";
            }
            else
            {
                // Send_Mail re-reads "mailsend", so changing the setting while the window is open
                // changes the route without updating this title.
                Window_Email_verfassen.Title = "atCrypt Emailversand über SMTP";
            }


            // Schriftarten laden.
            ComboBox_fontFamily.ItemsSource = Fonts.SystemFontFamilies;
            // Selection changes in this box go to FontSize_SelectionChanged, which applies the
            // chosen double to the editor selection.
            ComboBox_fontSize.ItemsSource = FontSizes;

            // Zip vorbelegen.
            CheckBox_Zip.IsChecked = true;

            //Signatur anhängen.
            string sig = MSMConfig.GetValue("mail_params", "UseSignature");

            // Only the exact string "true" loads a signature; any other value leaves the editor
            // empty.
            if (sig == "true")
            {
                //Signatur aus Datei signatur.rtf als RTF in das RichTextBox_Mail laden.
                try
                {
                    // RTF einlesen.
                    TextRange range = new TextRange(RichTextBox_Mail.Document.ContentStart, RichTextBox_Mail.Document.ContentEnd);
                    // FileMode.Open throws when signatur.rtf is missing or locked; the catch then
                    // shows a message and the editor stays empty, but caret and focus are still
                    // set below.
                    using (FileStream fStream = new FileStream(AppDomain.CurrentDomain.BaseDirectory + @"settings\" + "signatur.rtf", FileMode.Open))
                    {
                        // Loading into a range spanning the whole document replaces all existing
                        // content with the RTF signature.
                        range.Load(fStream, DataFormats.Rtf);
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show("Fehler beim Öffnen der Datei signatur.xaml.\nBitte die Berechtigungen überprüfen.", "Signaturdatei konnte nicht geöffnet werden.", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Caret goes to the start so the user types above the signature rather than after
                // it.
                RichTextBox_Mail.CaretPosition = RichTextBox_Mail.Document.ContentStart;       //Cursor an den Anfang des Textes setzen.

                // Fokus auf RichTextBox setzen.
                RichTextBox_Mail.Focus();
            }
        }
        #endregion

        #region Text formatting

        /// <summary>
        /// Schriftart ändern
        /// </summary>

        private void FontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, AddedItems is empty and [0] throws; the empty catch
            // ignores that, so only real selections change the font.
            try
            {
                // Items come from Fonts.SystemFontFamilies, so every real selection is a
                // FontFamily.
                var fontFamily = (FontFamily)e.AddedItems[0];
                // Applies to the selected text, or to the caret position when nothing is selected,
                // so the next typed text uses the font.
                ApplyPropertyValueToSelectedText(Inline.FontFamilyProperty, fontFamily);
                // Gives focus back to the editor so typing continues without a click.
                RichTextBox_Mail.Focus();
            }
            catch { }
        }

        /// <summary>
        /// Shared by both font handlers; a null value is ignored instead of being applied.
        /// </summary>
        private void ApplyPropertyValueToSelectedText(DependencyProperty formattingProperty, object value)
        {
            if (value == null)
                return;

            // With an empty selection WPF keeps the value for text typed at the caret, so choosing
            // a size before typing still takes effect.
            RichTextBox_Mail.Selection.ApplyPropertyValue(formattingProperty, value);
        }

        /// <summary>
        /// Schriftgröße ändern
        /// </summary>
        private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Passes the boxed double from FontSizes directly; an empty AddedItems throws and
                // is swallowed by the catch.
                ApplyPropertyValueToSelectedText(Inline.FontSizeProperty, e.AddedItems[0]);
                RichTextBox_Mail.Focus();
            }
            catch { }
        }

        /// <summary>
        /// Every caret move or selection change in the editor re-syncs the toolbar buttons and
        /// combo boxes.
        /// </summary>
        private void RichTextBox_Mail_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Refreshes the toggle buttons, list buttons and font combos from the current
            // selection.
            UpdateVisualState();
        }

        #endregion

        #region Symbolleistenbefehle

        /// <summary>
        /// Email verschicken.
        /// </summary>

        private void RibbonButton_Send_Click(object sender, RoutedEventArgs e)
        {
            //Prüfung auf Lizenz

              if(licensed == "false")MessageBox.Show("atCrypt Demoversion!\n\nSie benutzen eine Demoversion von atCrypt.\nEs wird ein Werbetext an das Ende Ihrer Nachricht angehängt, unabhängig davon\nob Sie eine Signatur verwenden oder nicht.\n\nBitte Lizensieren Sie den atCrypt um den vollen Funktionsumfang nutzen zu können.", "atCrypt Version Demoversion!", MessageBoxButton.OK, MessageBoxImage.Warning);
            // ___________________________________________________
            //
            // TEMP-Ordner leeren bzw. überprüfen ob dieser leer ist
            // ____________________________________________________

            ClassOrdnerLeeren.leere(TEMP_dir);

            // Re-counts after emptying: leftover files would otherwise be attached by the MAPI
            // branch, which attaches everything in temp, and 7z's "a" command would add to an
            // existing archive of the same name.
            int i = Directory.GetFiles(TEMP_dir).Length;       //Dateien aus Temp-Ordner zählen
            // Subfolders count too, so even an empty leftover subfolder blocks sending.
            int j = Directory.GetDirectories(TEMP_dir).Length; //Unterordner aus Temp-Ordner zählen
            // The non-short-circuit '|' evaluates both counts; one file or one folder is enough to
            // stop here.
            if ((i >= 1) | (j >= 1))
            {
                // Stops the send; the window stays open and the user can retry after cleaning the
                // folder.
                MessageBox.Show("Achtung! Die Email kann aufgrund eines Fehlers nicht versendet werden!\nGrund: Es sind noch Dateien im temporären Ordner:\n\"" + TEMP_dir + "\"\nvorhanden!!\n\nBitte alle Dateien in diesem Verzeichnis löschen.", "Fehler aufgetreten - temporäres Verzeichnis nicht leer!", MessageBoxButton.OK, MessageBoxImage.Hand);                
                // Logged so that a blocked send can be traced in the application log.
                Log.EintragFehler("Fehler beim leeren des temporären Verzeichnisses.");
            }
            else
            {
                // Prüfung, ob Kennwort der Komplexitätsrichtlinie entspricht:
                bool pwd_ispasswordcomplexity = Class_Passwort.ValidatePassword(TextBox_Passwort.Text);
                // The setting "password_komplex" set to exactly "false" switches the complexity
                // rule off; any other value keeps the result of ValidatePassword.
                if (MSMConfig.GetValue("app_params", "password_komplex") == "false") pwd_ispasswordcomplexity = true;

                // Allowed characters exclude the double quote and the backslash. That lets the
                // password go inside double quotes on the 7z command line unchanged. The pattern
                // uses "*", so an empty password also matches and is caught later in Send_Mail.
                Regex r = new Regex("^[A-Za-z0-9!$%/()=?*+:<>]*$");
                // Checked before the complexity rule, so a password with a forbidden character,
                // e.g. a space or 'ä', is rejected even when complexity checking is off.
                bool isMatch = r.IsMatch(TextBox_Passwort.Text);
                // On a forbidden character nothing is sent and the password field is highlighted
                // for correction.
                if (!isMatch)
                {
                    System.Windows.MessageBox.Show("Unerlaubte Zeichen im Passwort entdeckt!\n\nBitte verwenden Sie für das Passwort Kombinationen aus ausschließich folgenden Zeichen:\n\"ABCDEFGHIJKLMNOPQRSTUVWXYZ\"\n\"abcdefghijklmnopqrstuvwxyz\"\n\"1234567890\"\n\"!$%()=?*+:<>\"\n\nBitte korrigieren Sie das Passwort,\noder lassen Sie eines durch atCrypt generieren.", "Unerlaubte Zeichen im Passwort", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Highlight is reset only by the user interacting with the other fields'
                    // handlers or by a later value change; this handler leaves the password text
                    // in place.
                    TextBox_Passwort.Background = System.Windows.Media.Brushes.Bisque;
                }
                else
                {
                    // A password that fails complexity needs an explicit decision; a complex one
                    // goes straight to Send_Mail.
                    if (!pwd_ispasswordcomplexity)
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Das Kennwort entspricht nicht der MSM Komplexitätsrichtlinie!\n\nDas Kennwort muß mindestens 12 Zeichen lang sein und bestehen aus:\n\n- mindestens einem Großbuchstaben aus dem Bereich:\n[ABCDEFGHIJKLMNOPQRSTUVWXYZ]\n\n- mindestens einem Kleinbuchstaben aus dem Bereich:\n[abcdefghijklmnopqrstuvwxyz]\n\n- mindestens einer Zahl aus dem Bereich:\n[1234567890]\n\n- mindestens einem Sonderzeichen aus dem Bereich:\n[!$%()=?*+:<>]\n\nWollen Sie lieber ein sicheres Passwort verwenden?", "Kennwortkomplexität nicht ausreichend!", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        // "Yes" means the user wants a better password, so the current one is
                        // discarded and nothing is sent.
                        if (result == MessageBoxResult.Yes)
                        {
                            // Cleared field would fail the empty-password check in Send_Mail if
                            // the user pressed Send again without typing.
                            TextBox_Passwort.Text = "";
                            TextBox_Passwort.Background = System.Windows.Media.Brushes.Bisque;
                        }
                        else if (result == MessageBoxResult.No)
                        {
                            // "No" sends with the weak password; Send_Mail still checks for empty
                            // and for the placeholder "Passwort".
                            Send_Mail();
                        }
                    }
                    else if (pwd_ispasswordcomplexity)
                    {
                        // Complex password (or complexity check off): send directly.
                        Send_Mail();
                    }
                }
            }
        }


        /// <summary>
        /// Versenden abbrechen
        /// </summary>
        private void RibbonButton_Abbruch_Click(object sender, RoutedEventArgs e)
        {
            // TEMP-Ordner im Anwendungsverzeichnis leeren bzw. überprüfen ob dieser leer ist.
            ClassOrdnerLeeren.leere(TEMP_dir);
            // Cancelling reports "Fehler" so the caller treats the mail as not sent.
            OutputParam = "Fehler";
            // Temp has just been emptied, so no encrypted archive is left behind by a cancel.
            this.Close();
        }

        /// <summary>
        /// Passwort eingeben
        /// </summary>
        private void TextBox_Passwort_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder text "Passwort" on first focus; a typed password is left
            // untouched. Send_Mail also rejects the literal placeholder.
            if (TextBox_Passwort.Text == "Passwort")
            {
                TextBox_Passwort.Text = "";
                TextBox_Passwort.FontStyle = FontStyles.Normal;
            }
        }

        private void TextBox_Passwort_TextChanged(object sender, TextChangedEventArgs e)
        {

        }


        /// <summary>
        /// Checkbox-Anhangsformat-Orginal
        /// </summary>
        private void CheckBox_Orginal_Checked(object sender, RoutedEventArgs e)
        {
            // "Original" format means no encryption step: with both EXE and ZIP unchecked,
            // Send_Mail runs 7z not at all and the MAPI branch attaches only what is already in
            // temp.
            CheckBox_Exe.IsChecked = false;
            CheckBox_Exe.IsEnabled = false;
            CheckBox_Zip.IsChecked = false;
            // Boxes stay disabled until Original is unchecked again.
            CheckBox_Zip.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables the format boxes without checking them; the user must pick EXE or ZIP again.
        /// </summary>
        private void CheckBox_Orginal_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox_Zip.IsEnabled = true;
            // Same re-enabling as for the ZIP box.
            CheckBox_Exe.IsEnabled = true;
        }

        /// <summary>
        /// EXE and ZIP may both be checked; Send_Mail then creates two archives in temp.
        /// </summary>
        private void CheckBox_Exe_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox_Zip.IsEnabled = true;
            // Renaming applies only to the self-extracting archive, so it is offered only while
            // EXE is checked.
            checkBox_Umbenennen.IsEnabled = true;
        }

        /// <summary>
        /// Checking ZIP only re-enables EXE; it does not uncheck it.
        /// </summary>
        private void CheckBox_Zip_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox_Exe.IsEnabled = true;
        }

        /// <summary>
        /// Clears and disables rename whenever EXE is unchecked, which matters for the order in
        /// which contact settings are applied below.
        /// </summary>
        private void CheckBox_Exe_Unchecked(object sender, RoutedEventArgs e)
        {
            checkBox_Umbenennen.IsChecked = false;
            checkBox_Umbenennen.IsEnabled = false;
        }


        /// <summary>
        /// Rufe Kontakteliste auf.
        /// </summary>
        private void Button_CC_Click(object sender, RoutedEventArgs e)
        {
            // mailto puts the contact dialog into address-picking mode; its result fields are read
            // after the modal dialog closes.
            Kontakte_Liste kontakteListDialog = new Kontakte_Liste();
            kontakteListDialog.mailto = true;
            // Blocks until the contact dialog is closed.
            kontakteListDialog.ShowDialog();
            // A cancelled dialog keeps the entered CC.
            if (!kontakteListDialog.abbruch) TextBox_CC.Text = kontakteListDialog.email;
        }

        /// <summary>
        /// Picks the main recipient; unlike the CC button, a chosen contact also brings its stored
        /// password and attachment options.
        /// </summary>
        private void Button_AN_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog and mode as for CC.
            Kontakte_Liste kontakteListDialog = new Kontakte_Liste();
            kontakteListDialog.mailto = true;
            // Results are read only after this modal call returns.
            kontakteListDialog.ShowDialog();
            // On cancel the format falls back to a plain self-extracting EXE, with no ZIP and no
            // rename. The entered recipient and password are kept.
            if (kontakteListDialog.abbruch)
            {
                // Checking EXE fires CheckBox_Exe_Checked, which re-enables ZIP and rename before
                // both are unchecked here.
                CheckBox_Exe.IsChecked = true;
                CheckBox_Zip.IsChecked = false;
                checkBox_Umbenennen.IsChecked = false;
            }
            else
            {
                // A chosen contact overwrites recipient and password without asking.
                TextBox_An.Text = kontakteListDialog.email;
                // Password replaces any typed or generated password, even if empty; Send_Mail
                // would then reject the empty field.
                TextBox_Passwort.Text = kontakteListDialog.passwort;
                //Einstellung Checkboxen und Passwort laden.
                if (kontakteListDialog.SFX == true) CheckBox_Exe.IsChecked = true; else CheckBox_Exe.IsChecked = false;
                // Checking ZIP fires CheckBox_Zip_Checked, which enables the EXE box again.
                if (kontakteListDialog.ZIP == true) CheckBox_Zip.IsChecked = true; else CheckBox_Zip.IsChecked = false;
                // Checking this box fires CheckBox_2Mail_Checked, so the confirmation prompt
                // appears while the contact is applied; answering No unchecks it again.
                if (kontakteListDialog.passwort_senden == true) CheckBox_2Mail.IsChecked = true; else CheckBox_2Mail.IsChecked = false;
                // Applied after the EXE box, because unchecking EXE fires CheckBox_Exe_Unchecked,
                // which clears rename; setting it first would be undone.
                if (kontakteListDialog.umbenennen == true) checkBox_Umbenennen.IsChecked = true; else checkBox_Umbenennen.IsChecked = false;
            }
        }

        private void RibbonButton_Kontakte_Click(object sender, RoutedEventArgs e)
        {
            // Toolbar variant of the recipient picker; behaves like Button_AN_Click.
            Kontakte_Liste kontakteListDialog = new Kontakte_Liste();
            kontakteListDialog.mailto = true;
            // Modal; results are read afterwards.
            kontakteListDialog.ShowDialog();
            // Same cancel and ordering rules as in Button_AN_Click.
            if (kontakteListDialog.abbruch)
            {
                CheckBox_Exe.IsChecked = true;
                CheckBox_Zip.IsChecked = false;
                checkBox_Umbenennen.IsChecked = false;
            }
            else
            {
                // Recipient and password are overwritten exactly as with the AN button.
                TextBox_An.Text = kontakteListDialog.email;
                TextBox_Passwort.Text = kontakteListDialog.passwort;
                //Einstellung Checkboxen und Passwort laden.
                if (kontakteListDialog.SFX == true) CheckBox_Exe.IsChecked = true; else CheckBox_Exe.IsChecked = false;
                if (kontakteListDialog.ZIP == true) CheckBox_Zip.IsChecked = true; else CheckBox_Zip.IsChecked = false;
                // The MAPI branch of Send_Mail never reads this box, so with MAPI a checked value
                // has no effect on sending.
                if (kontakteListDialog.passwort_senden == true) CheckBox_2Mail.IsChecked = true; else CheckBox_2Mail.IsChecked = false;
                if (kontakteListDialog.umbenennen == true) checkBox_Umbenennen.IsChecked = true; else checkBox_Umbenennen.IsChecked = false;
            }
        }

        private void kontakte_OnAuswahlKontakt(string wert)
        {

        }

        /// <summary>
        /// Passwort generieren
        /// </summary>

        private void Button_Passwort_Generate_Click(object sender, RoutedEventArgs e)
        {
            // Erstelle ein zufälliges komplexes Passwort.
            TextBox_Passwort.Text = Class_Passwort.Passwort();
        }

        /// <summary>
        /// Asks for confirmation because the second mail carries the password in plain text
        /// alongside the encrypted attachment.
        /// </summary>
        private void CheckBox_2Mail_Checked(object sender, RoutedEventArgs e)
        {
            // Achtung Meldung anzeigen: Passwort wird per Email gesendet.
            MessageBoxResult result = System.Windows.MessageBox.Show("Passwort per Email senden.\n\nAchtung! Es wird eine zweite Email an den eingetragenen Empfänger Ihrer Mail gesendet,\ndie das Paswort zur Entschlüsselung des Anhanges im Klartext enthält.\n\nWollen Sie das Passwort wirklich mit einer zweiten Mail versenden?", "Passwort per Mail senden?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only an explicit Yes keeps the box checked; No or closing the prompt unchecks it.
            if (result == MessageBoxResult.Yes)
            {
                // User Entscheidung Weitermachen.
            }
            else
            {
                // Checkbox deaktivieren.
                CheckBox_2Mail.IsChecked = false;
            }
        }


        #endregion

        #region Helpers
        /// <summary>
        /// Order does not matter; each helper reads the current selection on its own.
        /// </summary>
        private void UpdateVisualState()
        {
            // Sets Bold, Italic, Underline and the alignment buttons.
            UpdateToggleButtonState();
            // Sets the bullet and numbering buttons.
            UpdateSelectionListType();
            // May change the font combo, which re-applies the same family through
            // FontFamily_SelectionChanged.
            UpdateSelectedFontFamily();
            // Sets or clears the size combo.
            UpdateSelectedFontSize();
        }

        /// <summary>
        /// Each alignment button is compared separately, so at most one of the four can be checked
        /// for a uniform selection.
        /// </summary>
        private void UpdateToggleButtonState()
        {
            // Mixed weights in the selection return UnsetValue, which leaves Bold unchecked.
            UpdateItemCheckedState(RibbonButton_Bold, Inline.FontWeightProperty, FontWeights.Bold);
            UpdateItemCheckedState(RibbonButton_Italic, Inline.FontStyleProperty, FontStyles.Italic);
            UpdateItemCheckedState(RibbonButton_Underline, Inline.TextDecorationsProperty, TextDecorations.Underline);

            // Block.TextAlignmentProperty is read from the paragraphs in the selection.
            UpdateItemCheckedState(RibbonRadioButton_AlignLeft, Block.TextAlignmentProperty, TextAlignment.Left);
            UpdateItemCheckedState(RibbonRadioButton_AlignCenter, Block.TextAlignmentProperty, TextAlignment.Center);
            UpdateItemCheckedState(RibbonRadioButton_AlignRight, Block.TextAlignmentProperty, TextAlignment.Right);
            UpdateItemCheckedState(RibbonRadioButton_AlignJustify, Block.TextAlignmentProperty, TextAlignment.Justify);
        }

        /// <summary>
        /// Checked only when the whole selection has exactly the expected value; e.g. half-bold
        /// text yields UnsetValue and unchecks Bold.
        /// </summary>
        private void UpdateItemCheckedState(ToggleButton button, DependencyProperty formattingProperty, object expectedValue)
        {
            // Returns DependencyProperty.UnsetValue when the selection has mixed values.
            object currentValue = RichTextBox_Mail.Selection.GetPropertyValue(formattingProperty);
            // Guards UnsetValue and null before calling Equals, so mixed or absent values always
            // mean unchecked.
            button.IsChecked = (currentValue != DependencyProperty.UnsetValue) && (currentValue != null) && currentValue.Equals(expectedValue);
        }

        /// <summary>
        /// Mirrors list formatting only when the selection starts and ends inside items of the same
        /// List.
        /// </summary>
        private void UpdateSelectionListType()
        {
            // Null when the selection start is not inside a paragraph.
            Paragraph startParagraph = RichTextBox_Mail.Selection.Start.Paragraph;
            Paragraph endParagraph = RichTextBox_Mail.Selection.End.Paragraph;
            // Both ends must sit in list items of one and the same List object; two separate lists
            // count as no list.
            if ((startParagraph != null) && (endParagraph != null) &&
                (startParagraph.Parent is ListItem) && (endParagraph.Parent is ListItem) &&
                Object.ReferenceEquals(((ListItem)startParagraph.Parent).List, ((ListItem)endParagraph.Parent).List))
            {
                // Marker style of the list containing the selection start.
                TextMarkerStyle style = ((ListItem)startParagraph.Parent).List.MarkerStyle;
                // Only Disc and Decimal are recognised; any other marker style leaves both buttons
                // as they were.
                if (style == TextMarkerStyle.Disc)
                {
                    // The two buttons are radio buttons, so checking one unchecks the other.
                    RibbonRadioButton_Bullets.IsChecked = true;
                }
                else if (style == TextMarkerStyle.Decimal)
                {
                    // Numbered list recognised.
                    RibbonRadioButton_Numbers.IsChecked = true;
                }
            }
            else
            {
                // Outside a single list both list buttons are cleared.
                RibbonRadioButton_Bullets.IsChecked = false;
                RibbonRadioButton_Numbers.IsChecked = false;
            }
        }

        /// <summary>
        /// Mixed fonts return UnsetValue and leave the combo box showing its previous item.
        /// </summary>
        private void UpdateSelectedFontFamily()
        {
            // Reads the font family common to the whole selection.
            object currentValue = RichTextBox_Mail.Selection.GetPropertyValue(Inline.FontFamilyProperty);
            // Cast is done only when the value is set.
            FontFamily currentFontFamily = (currentValue == DependencyProperty.UnsetValue) ? null : (FontFamily)currentValue;
            if (currentFontFamily != null)
            {
                // When this differs from the current item, SelectionChanged fires and re-applies
                // the same family to the selection.
                ComboBox_fontFamily.SelectedItem = currentFontFamily;
            }
        }

        /// <summary>
        /// Unlike the font family, a mixed size clears the size combo box.
        /// </summary>
        private void UpdateSelectedFontSize()
        {
            // Reads the font size common to the whole selection.
            object currentValue = RichTextBox_Mail.Selection.GetPropertyValue(Inline.FontSizeProperty);
            // A null SelectedValue clears the selection, which FontSize_SelectionChanged ignores
            // because AddedItems is then empty.
            ComboBox_fontSize.SelectedValue = (currentValue == DependencyProperty.UnsetValue) ? null : currentValue;
        }

        #endregion


        /// <summary>
        /// Removes the Bisque validation highlight as soon as the user works in the field.
        /// </summary>
        private void TextBox_An_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // SelectionChanged also fires on caret moves, so simply clicking into the field resets
            // the colour.
            TextBox_An.Background = Brushes.White;
        }

        /// <summary>
        /// Same highlight reset for the subject field.
        /// </summary>
        private void TextBox_Betreff_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // White is the normal background.
            TextBox_Betreff.Background = Brushes.White;
        }

        /// <summary>
        /// Validates the required fields, encrypts the attachment folder with 7z into temp, then
        /// sends by SMTP through Window1 or by MAPI through the local mail client. Every outcome
        /// except validation and 7z failures closes the window.
        /// </summary>
        private void Send_Mail()
        {
            // Logged before any check, so aborted attempts also appear in the log.
            this.Log.EintragEreignis("Emailversand wird vorbereitet.");

            // Abfrage SMTP/MAPI
            string mailsend = this.MSMConfig.GetValue("app_params", "mailsend");
            // Folder whose whole contents ("\\*") are packed; the folder itself is not touched.
            string AttachPath = this.MSMConfig.GetValue("app_params", "attachment_path");

            // Only "SMTP" and "MAPI" are handled; any other value leaves the window open without a
            // message.
            if (mailsend == "SMTP")
            {
                // Prüfe Pflichtfelder auf ausgefüllt sein.
                string err_message = "";
                // Flags that mark which fields get the Bisque highlight; all problems are
                // collected before one message is shown.
                bool cb_AN = true;
                bool cb_Betreff = true;
                bool cb_Pwd = true;
                if (TextBox_An.Text == "") { err_message = err_message + "- Emailadresse des Empfängers\n"; cb_AN = false; }
                if (TextBox_Betreff.Text == "") { err_message = err_message + "- Betreff der Nachricht\n"; cb_Betreff = false; }
                // The password is required here and in the MAPI branch; with an empty password 7z
                // would ask for one on its own console.
                if (TextBox_Passwort.Text == "") { err_message = err_message + "- Passwort zur Verschlüsselung des Anhangs"; cb_Pwd = false; }
                // The placeholder and the empty string exclude each other, so at most one password
                // line is added.
                if (TextBox_Passwort.Text == "Passwort") { err_message = err_message + "- Passwort darf nicht \"Passwort\" sein"; cb_Pwd = false; }


                // Prüfung ob alle Pflichtfelder ausgefüllt sind.
                if (err_message != "")
                {
                    // No archive is created and the window stays open for correction.
                    System.Windows.MessageBox.Show("Bitte noch folgende Pflichtfelder ausfüllen:\n\n" + err_message, "Eingabe unvollständig!", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Eingabefelder einfärben
                    if (cb_AN == false) TextBox_An.Background = Brushes.Bisque;
                    if (cb_Betreff == false) TextBox_Betreff.Background = Brushes.Bisque;
                    // These highlights are reset by the fields' own handlers.
                    if (cb_Pwd == false) TextBox_Passwort.Background = Brushes.Bisque;
                }
                else
                {

                    //Anhang je nach Vorgabe verschlüsseln - als SFX.
                    if (CheckBox_Exe.IsChecked == true)
                    {
                        //Ausgabe-Datei erstellen.
                        Process Anhang_verschlüsseln = new Process();
                        // Working directory makes the relative "temp\\" output path land in
                        // TEMP_dir.
                        Anhang_verschlüsseln.StartInfo.WorkingDirectory = install_dir;
                        // The bundled 7z.exe; a missing file makes Start throw and lands in the
                        // catch below.
                        Anhang_verschlüsseln.StartInfo.FileName = install_dir + @"\res\7z.exe";
                        if (checkBox_Umbenennen.IsChecked == true)
                        {
                            // -mx maximum compression, -mhe encrypts the file names as well,
                            // -sfx7z.sfx makes a self-extracting archive. With rename the archive
                            // gets ".msm", e.g. Dateiname_Anhang "Anhang" gives temp\Anhang.msm.
                            Anhang_verschlüsseln.StartInfo.Arguments = " -mx -mhe -p\"" + TextBox_Passwort.Text + "\" a -sfx7z.sfx temp\\"+ MSMConfig.GetValue("mail_params", "Dateiname_Anhang") +".msm \"" + AttachPath + "\\*\"";
                        }
                        else
                        {
                            // Same self-extracting archive written as an .exe, e.g.
                            // temp\Anhang.exe.
                            Anhang_verschlüsseln.StartInfo.Arguments = " -mx -mhe -p\"" + TextBox_Passwort.Text + "\" a -sfx7z.sfx temp\\" + MSMConfig.GetValue("mail_params", "Dateiname_Anhang") + ".exe \"" + AttachPath + "\\*\"";
                        }
                        // 7z runs without a console window, so the user sees nothing of it.
                        Anhang_verschlüsseln.StartInfo.CreateNoWindow = true;
                        // A failure to start 7z or an exit code other than 0 shows the message and
                        // stops the send; the window stays open.
                        try
                        {
                            // Start and WaitForExit block the UI thread until 7z finishes.
                            Anhang_verschlüsseln.Start();
                            Anhang_verschlüsseln.WaitForExit();
                            // A non-zero exit code is turned into an exception so it takes the
                            // same error path as a failed start.
                            if (Anhang_verschlüsseln.ExitCode != 0) throw new Exception("7-Zip Rückgabewert " + Anhang_verschlüsseln.ExitCode);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Emailanhang konnte nicht verschlüsselt werden!\nBitte installieren Sie atCrypt neu!", "Emailanhang konnte nicht verschlüsselt werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.Log.EintragFehler("Emailanhang konnte nicht verschlüsselt werden! Ursache: " + ex.Message);
                            // Process handle is released on both paths.
                            Anhang_verschlüsseln.Close();
                            // A partly written archive may stay in temp; the Send button empties
                            // temp again before the next attempt.
                            return;
                        }
                        // Success path: handle released, temp now holds the archive.
                        Anhang_verschlüsseln.Close();
                    }
                    //Anhang je nach Vorgabe verschlüsseln - als ZIP.
                    if (CheckBox_Zip.IsChecked == true)
                    {
                        //Ausgabe-Datei erstellen.
                        Process Anhang_verschlüsseln = new Process();
                        // Same working directory as for the SFX, so output lands in TEMP_dir.
                        Anhang_verschlüsseln.StartInfo.WorkingDirectory = install_dir;
                        // Same executable as for the SFX.
                        Anhang_verschlüsseln.StartInfo.FileName = install_dir + @"\res\7z.exe";
                       // Archive type follows the .zip extension; only -p is given, so the ZIP
                       // keeps 7z's default compression and its file names remain visible.
                       Anhang_verschlüsseln.StartInfo.Arguments = " -p\"" + TextBox_Passwort.Text + "\" a temp\\" + MSMConfig.GetValue("mail_params", "Dateiname_Anhang") + ".zip \"" + AttachPath + "\\*\"";
                        // No console window, as for the SFX run.
                        Anhang_verschlüsseln.StartInfo.CreateNoWindow = true;
                        try
                        {
                            Anhang_verschlüsseln.Start();
                            Anhang_verschlüsseln.WaitForExit();
                            // Non-zero exit codes are reported like a failed start.
                            if (Anhang_verschlüsseln.ExitCode != 0) throw new Exception("7-Zip Rückgabewert " + Anhang_verschlüsseln.ExitCode);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Emailanhang konnte nicht verschlüsselt werden!\nBitte installieren Sie atCrypt neu!", "Emailanhang konnte nicht verschlüsselt werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.Log.EintragFehler("Emailanhang konnte nicht verschlüsselt werden! Ursache: " + ex.Message);
                            Anhang_verschlüsseln.Close();
                            // With both formats checked, an SFX created before this point stays in
                            // temp until the next send attempt empties it.
                            return;
                        }
                        // Handle released after a successful run.
                        Anhang_verschlüsseln.Close();
                    }




                    //Body als RTF in String wandeln.
                    string mailbody_rtf = string.Empty;

                    // RTF is produced by saving the editor content into memory and reading it back
                    // as a string.
                    MemoryStream buffer = new MemoryStream();
                    try
                    {
                        // get the full range of text in the editor.
                        TextRange range = new TextRange(RichTextBox_Mail.Document.ContentStart, RichTextBox_Mail.Document.ContentEnd);
                        // save the content as rich text to the buffer.
                        range.Save(buffer, DataFormats.Rtf);
                        // now jump to the beginning of that buffer.
                        buffer.Seek(0, SeekOrigin.Begin);
                        // Reading from the start of the buffer returns the full RTF document text.
                        using (var stream = new StreamReader(buffer))
                        {
                            // read the contents of the buffer into a string
                            mailbody_rtf = stream.ReadToEnd();
                        }
                    }
                    finally
                    {
                        // Dispose is harmless after the StreamReader has already disposed the
                        // buffer.
                        if (buffer != null) buffer.Dispose();
                    }

                    //Umwandlung RTF nach HTML
                    string mailbody_html = markupConverter.ConvertRtfToHtml(mailbody_rtf);

                    // Umbenennenhinweis: only when the .msm file was made, i.e. with "Als EXE".
                    if (CheckBox_Exe.IsChecked == true && checkBox_Umbenennen.IsChecked == true)
                    {
                        // Appended only when a .msm file was produced; tells the recipient to
                        // rename it back to .exe. Both names use the same Dateiname_Anhang value.
                        mailbody_html = mailbody_html + "<br><hr><font size=\"1\"><b>Wichtiger Hinweis zum Anhang:</b><br>Bitte Speichern Sie die angehängte Datei <b>"+ MSMConfig.GetValue("mail_params", "Dateiname_Anhang") +".msm</b> auf Ihrem Computer und benennen diese um in <b>"+MSMConfig.GetValue("mail_params", "Dateiname_Anhang")+".exe</b>. Danach können Sie die Datei via Doppelklick mit dem Ihnen bekannten Passwort entschlüsseln.</font>";
                    }

                    // Lizenzierungskennung in Mailbody
                    mailbody_html = mailbody_html + LastString;

                    // Email Versand
                    string Versand_Status = "";
                    // Window1 does the SMTP send; its properties must be set before ShowDialog and
                    // its result is read from OutputParam afterwards.
                    Window1 Send_Dia = new Window1();
                    // The password mail is enabled only through this box, which the Loaded handler
                    // disables unless the route is SMTP.
                    if (CheckBox_2Mail.IsChecked == true)
                    {
                        Send_Dia.Send_PWD = true;
                        // Password mail body names the subject, holds the password in plain text
                        // and ends with the same footer as the main mail.
                        Send_Dia.body_PWD = "<font size=\"1\">Guten Tag,<br><br>Sie haben von uns eine Email erhalten mit dem Betreff:<br><b>" + TextBox_Betreff.Text + "</b> und einem verschlüsselten Anhang.<br>Um diesen Anhang zu entschlüsseln, benutzen Sie bitte das folgende Passwort:<br><b>" + TextBox_Passwort.Text + "</font></b><br><br>" + LastString;
                        // Subject of the password mail quotes the main subject.
                        Send_Dia.Betreff_PWD = "atCrypt Passwort zu: \"" + TextBox_Betreff.Text + "\"";
                    }
                    // Strings are passed unchanged; address validation, if any, happens in
                    // Window1.
                    Send_Dia.An = TextBox_An.Text;
                    Send_Dia.CC = TextBox_CC.Text;
                    Send_Dia.Betreff = TextBox_Betreff.Text;
                    // HTML body: converted editor text, optional rename hint, then the footer.
                    Send_Dia.Mail = mailbody_html;
                    // Hidden during the modal send dialog and closed afterwards in every case.
                    this.Visibility = Visibility.Hidden;
                    Send_Dia.ShowDialog();
                    // Any value other than "OK", including null, counts as failure and is written
                    // to the log as the cause.
                    Versand_Status = Send_Dia.OutputParam;
                    // Failure is reported, logged and written to the send report with status
                    // "Fehler".
                    if (Versand_Status != "OK")
                    {
                        System.Windows.MessageBox.Show("Fehler beim Versand aufgetreten!\n\nBitte überprüfen Sie das Application Log auf Fehlermeldungen\nund  wiederholen den Vorgang zu einem späteren Zeitpunkt.", "Email konnte nicht versendet werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        // Log line holds the recipient and the cause returned by Window1.
                        this.Log.EintragFehler("Emailversand via SMTP: Email an " + TextBox_An.Text + " konnte nicht versendet werden. Ursache: " + Versand_Status);
                        // Caller sees "Fehler" after the window closes.
                        this.OutputParam = "Fehler";
                        if (TextBox_CC.Text == "")
                        {
                            // "leer" stands for an empty CC field in the send report; the report
                            // also records the password and subject.
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, "leer", "SMTP", TextBox_Passwort.Text, TextBox_Betreff.Text, "Fehler");
                        }
                        else
                        {
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, TextBox_CC.Text, "SMTP", TextBox_Passwort.Text, TextBox_Betreff.Text, "Fehler");
                        }
                    }
                    else if (Versand_Status == "OK")
                    {
                        // Success means Window1 reported "OK"; delivery beyond the SMTP server is
                        // not checked.
                        System.Windows.MessageBox.Show("Email erfogreich versendet!\n\nBitte Beachten:\natCrypt kann nur die korrekte Verbindung zu Ihrem SMTP-Mailserver gewährleisten,\nnicht aber die korrekte Zustellung vom SMTP-Server zum Empfänger!\n\nSollte die Email beim Epfänger nicht angekommen sein,\nkontrollieren Sie bitte die Empfänger Emailadresse im Sendeprotokoll\noder prüfen Sie den Posteingang Ihres Emailkontos auf mögliche Hinweise auf Unzustellbarkeit.\n\nDer Emailanhang wird jetzt gelöscht und das Emailformular geschlossen.", "Email erfolgreich versendet!", MessageBoxButton.OK, MessageBoxImage.Information);
                        this.Log.EintragEreignis("Emailversand via SMTP: Email an " + TextBox_An.Text + " erfolgreich gesendet.");
                        // Caller sees "OK" after the window closes.
                        this.OutputParam = "OK";
                        if (TextBox_CC.Text == "")
                        {
                            // Send report status "versendet" marks a completed SMTP send.
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, "leer", "SMTP", TextBox_Passwort.Text, TextBox_Betreff.Text, "versendet");
                        }
                        else
                        {
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, TextBox_CC.Text, "SMTP", TextBox_Passwort.Text, TextBox_Betreff.Text, "versendet");
                        }
                    }
                    // The window closes after both outcomes; a retry needs a new window.
                    this.Close();
                }
            }
            else if (mailsend == "MAPI")
            {

                // Prüfe Pflichtfelder auf ausgefüllt sein.
                string err_message = "";
                // Validation identical to the SMTP branch.
                bool cb_AN = true;
                bool cb_Betreff = true;
                bool cb_Pwd = true;
                if (TextBox_An.Text == "") { err_message = err_message + "- Emailadresse des Empfängers\n"; cb_AN = false; }
                if (TextBox_Betreff.Text == "") { err_message = err_message + "- Betreff der Nachricht\n"; cb_Betreff = false; }
                if (TextBox_Passwort.Text == "") { err_message = err_message + "- Passwort zur Verschlüsselung des Anhangs"; cb_Pwd = false; }
                // Placeholder "Passwort" is rejected here too.
                if (TextBox_Passwort.Text == "Passwort") { err_message = err_message + "- Passwort darf nicht \"Passwort\" sein"; cb_Pwd = false; }


                // Prüfung ob alle Pflichtfelder ausgefüllt sind.
                if (err_message != "")
                {
                    // Nothing is encrypted and the window stays open.
                    System.Windows.MessageBox.Show("Bitte noch folgende Pflichtfelder ausfüllen:\n\n" + err_message, "Eingabe unvollständig!", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Eingabefelder einfärben
                    if (cb_AN == false) TextBox_An.Background = Brushes.Bisque;
                    if (cb_Betreff == false) TextBox_Betreff.Background = Brushes.Bisque;
                    // Highlights as in the SMTP branch.
                    if (cb_Pwd == false) TextBox_Passwort.Background = Brushes.Bisque;
                }
                else
                {

                    //Anhang je nach Vorgabe verschlüsseln - als SFX.
                    if (CheckBox_Exe.IsChecked == true)
                    {
                        //Ausgabe-Datei erstellen.
                        Process Anhang_verschlüsseln = new Process();
                        // Encryption steps repeat the SMTP branch; only the log texts differ.
                        Anhang_verschlüsseln.StartInfo.WorkingDirectory = install_dir;
                        Anhang_verschlüsseln.StartInfo.FileName = install_dir + @"\res\7z.exe";
                        if (checkBox_Umbenennen.IsChecked == true)
                        {
                            // Rename variant: SFX written with ".msm". No rename hint is added in
                            // this branch.
                            Anhang_verschlüsseln.StartInfo.Arguments = " -mx -mhe -p\"" + TextBox_Passwort.Text + "\" a -sfx7z.sfx temp\\" + MSMConfig.GetValue("mail_params", "Dateiname_Anhang") + ".msm \"" + AttachPath + "\\*\"";
                        }
                        else
                        {
                            // Plain SFX written as .exe.
                            Anhang_verschlüsseln.StartInfo.Arguments = " -mx -mhe -p\"" + TextBox_Passwort.Text + "\" a -sfx7z.sfx temp\\"+ MSMConfig.GetValue("mail_params", "Dateiname_Anhang")+".exe \"" + AttachPath + "\\*\"";
                        }
                        Anhang_verschlüsseln.StartInfo.CreateNoWindow = true;
                        try
                        {
                            Anhang_verschlüsseln.Start();
                            Anhang_verschlüsseln.WaitForExit();
                            // Non-zero exit codes take the error path.
                            if (Anhang_verschlüsseln.ExitCode != 0) throw new Exception("7-Zip Rückgabewert " + Anhang_verschlüsseln.ExitCode);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Emailanhang konnte nicht verschlüsselt werden!\nBitte installieren Sie atCrypt neu!", "Emailanhang konnte nicht verschlüsselt werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            // Log entry marks the MAPI route.
                            this.Log.EintragFehler("Emailversand via MAPI: Emailanhang konnte nicht verschlüsselt werden. Ursache: " + ex.Message);
                            Anhang_verschlüsseln.Close();
                            // Window stays open; temp is emptied on the next Send.
                            return;
                        }
                        Anhang_verschlüsseln.Close();
                    }
                    //Anhang je nach Vorgabe verschlüsseln - als ZIP.
                    if (CheckBox_Zip.IsChecked == true)
                    {
                        //Ausgabe-Datei erstellen.
                        Process Anhang_verschlüsseln = new Process();
                        Anhang_verschlüsseln.StartInfo.WorkingDirectory = install_dir;
                        Anhang_verschlüsseln.StartInfo.FileName = install_dir + @"\res\7z.exe";
                        // ZIP variant, same options as in the SMTP branch.
                        Anhang_verschlüsseln.StartInfo.Arguments = " -p\"" + TextBox_Passwort.Text + "\" a temp\\" + MSMConfig.GetValue("mail_params", "Dateiname_Anhang") + ".zip \"" + AttachPath + "\\*\"";
                        Anhang_verschlüsseln.StartInfo.CreateNoWindow = true;
                        try
                        {
                            Anhang_verschlüsseln.Start();
                            Anhang_verschlüsseln.WaitForExit();
                            // Non-zero exit codes take the error path.
                            if (Anhang_verschlüsseln.ExitCode != 0) throw new Exception("7-Zip Rückgabewert " + Anhang_verschlüsseln.ExitCode);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Emailanhang konnte nicht verschlüsselt werden!\nBitte installieren Sie atCrypt neu!", "Emailanhang konnte nicht verschlüsselt werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.Log.EintragFehler("Emailversand via MAPI: Emailanhang konnte nicht verschlüsselt werden. Ursache: " + ex.Message);
                            Anhang_verschlüsseln.Close();
                            // Window stays open after a ZIP failure.
                            return;
                        }
                        Anhang_verschlüsseln.Close();
                    }

                    //Fenster minimieren.
                    Window_Email_verfassen.WindowState = WindowState.Minimized;

                    // MAPI helper collects attachments and recipients and then opens the mail
                    // client.
                    SendFileTo.MAPI mapi = new SendFileTo.MAPI();

                    // Richbox Text nach string umwandeln.
                    string body = new TextRange(RichTextBox_Mail.Document.ContentStart, RichTextBox_Mail.Document.ContentEnd).Text;

                    // Every file in temp is attached, which is why the Send button refuses to
                    // continue when temp is not empty; with EXE and ZIP both checked, both
                    // archives are attached.
                    var dInfo = new DirectoryInfo(install_dir + "\\temp");

                    foreach (FileInfo item in dInfo.GetFiles())
                    {
                        // Attachments are added by full path.
                        mapi.AddAttachment(install_dir + "\\temp\\" + item.Name);
                    }

                    // The whole To field is passed as one recipient string.
                    mapi.AddRecipientTo(TextBox_An.Text);                                  //Adde Emailempfänger
                    // CC is added only when the field is not empty.
                    if (TextBox_CC.Text != "") mapi.AddRecipientCC(TextBox_CC.Text);

                    // Opens the client's compose window with subject and plain-text body; the HTML
                    // formatting, rename hint and footer are not used on this route. A return of 0
                    // means the mail was handed over.
                    int rc_mapi = mapi.SendMailPopup(TextBox_Betreff.Text, body);       //Versende Email
                    // Pauses the UI thread for half a second before the result is evaluated.
                    Thread.Sleep(500);

                    // Handover succeeded; the actual sending is left to the mail client.
                    if (rc_mapi == 0) //Erfolgreiche Übergabe an MAPI - Client
                    {
                        // Recorded together with OutputParam "OK".
                        this.mailversand_ok = true;
                        this.OutputParam = "OK";
                        this.Log.EintragEreignis("Emailversand via MAPI: Email an: "+ TextBox_An.Text + " an Emailclient übergeben.");
                        if (TextBox_CC.Text == "")
                        {
                            // Status "übergeben" records a handover rather than a confirmed send.
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, "leer", "MAPI", TextBox_Passwort.Text, TextBox_Betreff.Text, "übergeben");
                        }
                        else
                        {
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, TextBox_CC.Text, "MAPI", TextBox_Passwort.Text, TextBox_Betreff.Text, "übergeben");
                        }
                    }
                    else if (rc_mapi != 0) //Fehler: Übergabe an MAPI-Client nicht erfolgreich oder vom Nutzer abgebrochen.
                    {
                        // Non-zero covers both a client error and the user cancelling in the
                        // client.
                        System.Windows.MessageBox.Show("Fehler bei Übergabe an externen Emailclient,\noder Abbruch durch Benutzer.!\n\nStellen Sie sicher, daß ein Emailclient auf Ihrem Computer\ninstalliert und konfiguriert ist.", "Email konnte nicht übergeben werden!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.Log.EintragFehler("Emailversand via MAPI: Email an: "+ TextBox_An.Text + " konnte an Emailclient nicht übergeben werden.");
                        // Caller sees "Fehler".
                        this.OutputParam = "Fehler";
                        this.mailversand_ok = false;
                        if (TextBox_CC.Text == "")
                        {
                            // Send report written with status "Fehler".
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, "leer", "MAPI", TextBox_Passwort.Text, TextBox_Betreff.Text, "Fehler");
                        }
                        else
                        {
                            class_Sendebericht.EintragEreignis(TextBox_An.Text, TextBox_CC.Text, "MAPI", TextBox_Passwort.Text, TextBox_Betreff.Text, "Fehler");
                        }
                    }

                    //Beende Email-Generieren
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Clears the ReadOnly attribute on the folder, its files and, recursively, on every
        /// subfolder, depth first.
        /// </summary>
        static void UpdateFileAttributes(DirectoryInfo dInfo)
        {
            // The folder's own attribute is cleared before its contents.
            dInfo.Attributes &= ~FileAttributes.ReadOnly;
            foreach (var item in dInfo.GetFiles())
            {
                // Only the ReadOnly bit is removed; other attributes stay set.
                item.Attributes &= ~FileAttributes.ReadOnly;
            }
            foreach (var subDInfo in dInfo.GetDirectories())
            {
                // Recursion descends through every subfolder level.
                UpdateFileAttributes(subDInfo);
            }
        }

        /// <summary>
        /// Opens the send-preparation box modally and closes this window when that box reports an
        /// empty list.
        /// </summary>
        private void RibbonButton_Versandbox_Click(object sender, RoutedEventArgs e)
        {
            //Inhalte laden.
            Versandvorbereitung VSBox_form = new Versandvorbereitung();
            // Blocks until the preparation box closes.
            VSBox_form.ShowDialog();
            // ListeLeer is read after the dialog has closed.
            bool versandbox_leer = VSBox_form.ListeLeer;
            if (versandbox_leer)
            {
                // Closing here leaves OutputParam unset.
                this.Close();
            }
        }

    }
}
