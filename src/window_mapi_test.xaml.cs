/*
 * Runs a MAPI test window where the user picks an attachment and enters recipient, subject and
 * message, and the send button passes these to SendFileTo.MAPI to open a mail popup. After a fixed
 * wait, the MAPI status string decides success or failure. The result is logged, shown in a
 * message box and reported to OnChangeStatusMAPI subscribers as "ok" or "fehler". The window
 * closes itself only on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SendFileTo;
using System.Threading;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für window_mapi_test.xaml
    /// </summary>
    public partial class Window2 : Window
    {
        public delegate void ChangeStatusMAPI(string wert);
        /// <summary>
        /// Raised with "ok" after a successful test and with "fehler" after a failed one; each
        /// raise is null-checked because there may be no subscribers.
        /// </summary>
        public event ChangeStatusMAPI OnChangeStatusMAPI;
        string licensed = Class_lizenc_check.check_licence();
        /// <summary>
        /// The settings path is the application base directory plus settings\settings.xml, built
        /// when the window is constructed.
        /// </summary>
        ClassMSMSettings MSMConfig = new ClassMSMSettings(AppDomain.CurrentDomain.BaseDirectory + "settings\\settings.xml");
        ClassLogFile Log = new ClassLogFile();

        public Window2()
        {
            InitializeComponent();
        }

        private void button_dir_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            bool? result = dlg.ShowDialog();

            // ShowDialog returns false or null on cancel, so the previous attachment path is kept.
            if (result == true)
            {
                this.textBox_Anhang.Text  = dlg.FileName;
            }

    }

      private void button_senden_Click(object sender, RoutedEventArgs e)
        {
            // The range spans the whole document, so its Text joins all paragraphs with line
            // breaks.
            TextRange textrange = new TextRange(richTextBox_Nachricht.Document.ContentStart, richTextBox_Nachricht.Document.ContentEnd);

            // All four inputs must be non-empty; an empty paragraph's line break counts as empty.
            // The placeholder text counts as a message if the box never got focus.
            if (this.textBox_empfaenger.Text != "" && this.textBox_betreff.Text != "" && this.textBox_Anhang.Text != "" && textrange.Text.Trim() != "") 
            {
                SendFileTo.MAPI mapi = new SendFileTo.MAPI();
                mapi.AddAttachment(this.textBox_Anhang.Text);
                mapi.AddRecipientTo(this.textBox_empfaenger.Text);
                mapi.SendMailPopup(this.textBox_betreff.Text, textrange.Text);
                
                // der geöffnete Messenger blockiert die Abfrage!
                Thread.Sleep(5000);

                // Success needs exactly the string "OK [0]"; any other status, including an empty
                // one, takes the failure branch and leaves the window open for another try.
                if (mapi.GetLastError()=="OK [0]")
                {
                    // erfolgreich
                    if (OnChangeStatusMAPI!=null)
                    {
                        OnChangeStatusMAPI("ok");
                    }
                    Log.EintragEreignis("MAPI Test erfolgreich abgeschlossen.");
                    MessageBox.Show("MAPI Test erfolgreich abgeschlossen.\nRückgabe:\n\n" + mapi.GetLastError(), "MAPI Test erfolgreich!", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    // nicht erfolgreich
                    Log.EintragFehler("MAPI Test konnte nicht erfolgreich abgeschlossen werden. Grund: " + mapi.GetLastError() + ".");
                    MessageBox.Show("Fehler während des Tests der MAPI Funktion aufgetreten!\n\nFehlermeldung:\n- " + mapi.GetLastError() + "\n\nUm die MAPI Funktion nutzen zu können, muß der MAPI Test erfolgreich abgeschlossen werden.", "MAPI Test !", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (OnChangeStatusMAPI != null)
                    {
                        OnChangeStatusMAPI("fehler");
                    }
                }
            }
            else
            {
                MessageBox.Show("Bitte alle Felder ausfüllen!", "Pflichtfelder fehlen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
  
        }

        private void richTextBox_Nachricht_GotFocus(object sender, RoutedEventArgs e)
        {
            // The first focus gain clears the placeholder; later ones keep the typed message.
            richTextBox_Nachricht.Document.Blocks.Clear();
            richTextBox_Nachricht.GotFocus -= richTextBox_Nachricht_GotFocus;
        }

        private void button_Abbruch_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is pressed, which this handler
            // ensures.
            this.DragMove();
        }
    }
}
