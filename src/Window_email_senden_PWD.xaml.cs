/*
 * Sends one HTML email on a background worker as soon as the window loads, using SMTP settings
 * read from the settings file, then closes the window. The caller sets the recipient, subject and
 * body properties beforehand. The worker reads the SMTP values, undoes the per-character shift on
 * the stored password, configures the shared client and message fields and sends. The outcome is
 * left in OutputParam as "OK" or the error text, and the completion handler disposes the client
 * and worker and closes the window.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Button = System.Windows.Controls.Button;
using System.Windows.Threading;


namespace VeldeFen
{
    /// <summary>
    /// Interaction logic for Window_email_senden_PWD.xaml
    /// </summary>
    public partial class Window_email_senden_PWD : System.Windows.Window
    {
        #region Variablendeklaration
        string licensed = Class_lizenc_check.check_licence();

        ClassLogFile Log = new ClassLogFile();

        /// <summary>
        /// Runs worker_pwd_DoWork off the UI thread so the window stays responsive during the send;
        /// its completion handler closes the window.
        /// </summary>
        private BackgroundWorker worker_pwd = new BackgroundWorker(); //Workerthread für Emailversand

        SmtpClient smtpClient_PWD = new SmtpClient();
        MailMessage message_PWD = new MailMessage();

        string password_verschluesselt_alt;
        string SMTPPassword;

        /// <summary>
        /// Values are read from settings\settings.xml below the application folder each time the
        /// worker runs.
        /// </summary>
        ClassMSMSettings MSMConfig = new ClassMSMSettings(AppDomain.CurrentDomain.BaseDirectory + "settings\\settings.xml");

        int SMTPPort;

        string install_dir = AppDomain.CurrentDomain.BaseDirectory;

        public string Mail_PWD { get; set; }

        public bool Send_PWD { get; set; }
        public string Betreff_PWD { get; set; }
        public string An { get; set; }

        /// <summary>
        /// "OK" after a successful send, otherwise the exception message; null if the worker never
        /// finished a pass.
        /// </summary>
        public string OutputParam { get; private set; }

        bool fertig = false;
        bool abbruch = false;
        #endregion

        #region Initialisierung
        public Window_email_senden_PWD()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventbehandlung
        private void Window_PWD_Loaded(object sender, RoutedEventArgs e)
        {

            // Configured and started on Loaded so the window is already shown before sending
            // begins.
            worker_pwd.WorkerSupportsCancellation = true;
            worker_pwd.WorkerReportsProgress = true;

            worker_pwd.DoWork += worker_pwd_DoWork;
            worker_pwd.RunWorkerCompleted += worker_pwd_RunWorkerCompleted;

            worker_pwd.RunWorkerAsync();
        }
        #endregion

        /// <summary>
        /// Raised on the UI thread that started the worker, so it can close the window; both
        /// branches release the client and worker and close regardless of cancellation.
        /// </summary>
        private void worker_pwd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                smtpClient_PWD.Dispose();

                worker_pwd.CancelAsync();
                worker_pwd.Dispose();
                GC.Collect();

                this.Close();
            }
            else
            {
                smtpClient_PWD.Dispose();

                worker_pwd.CancelAsync();
                worker_pwd.Dispose();
                GC.Collect();

                this.Close();
            }
        }

        private void worker_pwd_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop body runs at most once: fertig is set at the end of the pass, and
            // cancellation is only checked before it starts.
            while (!worker_pwd.CancellationPending && !fertig)
            {
                password_verschluesselt_alt = MSMConfig.GetValue("mail_params", "SMTPPassword");

                SMTPPassword = "";
                // Each stored character is shifted down by two code points to get the clear
                // password, e.g. stored "c3" gives "a1"; an empty stored value gives an empty
                // password.
                for (int i = 0; i < password_verschluesselt_alt.Length; i++)
                {
                    SMTPPassword = SMTPPassword + (Char)(password_verschluesselt_alt[i] - 2);
                }

                string SMTPPortString = MSMConfig.GetValue("mail_params", "SMTPPort");

                // On a non-numeric port the error is only logged and SMTPPort keeps its earlier
                // value, 0 on a first run.
                try
                {
                    SMTPPort = Convert.ToInt32(SMTPPortString);
                }
                catch (Exception fe)
                {
                    Log.EintragFehler("SMTP Emailversand -> Fehler beim Initialisieren des SMTP Ports. Grund: " + fe.Message);
                }

                // Any value other than "keinen" or "STARTTLS" leaves EnableSsl at its current
                // setting.
                if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "keinen")
                {
                    smtpClient_PWD.EnableSsl = false;
                }
                else if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "STARTTLS")
                {
                    smtpClient_PWD.EnableSsl = true;
                }


                try
                {

                    smtpClient_PWD.Port = SMTPPort;
                    smtpClient_PWD.Host = MSMConfig.GetValue("mail_params", "SMTPServerAdress");
                    // Timeout is in milliseconds, so 100000000 is roughly 27.8 hours.
                    smtpClient_PWD.Timeout = 100000000;
                    smtpClient_PWD.UseDefaultCredentials = false;
                    string SMTPUser = MSMConfig.GetValue("mail_params", "SMTPUser");
                    smtpClient_PWD.Credentials = new System.Net.NetworkCredential(SMTPUser, SMTPPassword);

                    MailAddress from = new MailAddress(MSMConfig.GetValue("mail_params", "SMTPSenderAdress"), MSMConfig.GetValue("mail_params", "SMTPName"));



                    message_PWD.From = from;
                    // An must hold a valid address; a null, empty or malformed value throws here
                    // and is reported through the outer catch.
                    message_PWD.To.Add(An);
                    message_PWD.Subject = this.Betreff_PWD;
                    message_PWD.IsBodyHtml = true;
                    message_PWD.Body = Mail_PWD;



                    //try - catch Block to trap any errors:
                    try
                    {
                        smtpClient_PWD.Send(message_PWD);
                        OutputParam = "OK";
                    }

                    catch (Exception ex)
                    {
                        // The caller reads the message as OutputParam once the window has closed.
                        OutputParam = ex.Message;
                        Log.EintragFehler("Passwort konnte per Email nicht gesndet werden. Ursache: " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    OutputParam = ex.Message;
                    Log.EintragFehler("Passwort konnte per Email nicht gesndet werden. Ursache: " + ex.Message);
                }

                // The message is disposed whether or not sending succeeded, before the pass ends.
                message_PWD.Dispose();

                fertig = true;
            }
        }


    }
}
