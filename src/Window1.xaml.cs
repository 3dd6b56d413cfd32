/*
 * Sends up to two HTML mails through SMTP settings read from settings\settings.xml and reports the
 * outcome to the caller. As soon as the window loads, a BackgroundWorker runs worker_DoWork, which
 * first sends an optional separate mail built from Betreff_PWD and body_PWD when Send_PWD is set.
 * It then sends the main mail to An, with CC and every file in the temp folder as attachments. The
 * worker leaves its result in the shared fields erfolg and Fehlermeldung.
 * worker_RunWorkerCompleted reads them on the UI thread, turns them into OutputParam and closes
 * the window, so callers must set the public properties before the window is shown.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace VeldeFen
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Raw SMTPPassword value from the settings; each send path reloads it before deriving
        /// SMTPPassword from it.
        /// </summary>
        private string password_verschluesselt_alt;
        /// <summary>
        /// Rebuilt from an empty string before each client is configured, so nothing from the
        /// optional first mail carries into the main mail.
        /// </summary>
        private string SMTPPassword;
        private int SMTPPort;

        public string Mail { get; set; }
        public string An { get; set; }
        public string CC { get; set; }
        public string Betreff { get; set; }
        /// <summary>
        /// Written only by the completion handler: "OK" after the main mail went out, otherwise the
        /// caught exception message, which is an empty string on a cancellation without an error.
        /// </summary>
        public string OutputParam { get; private set; }
        public string body_PWD { get; set; }
        /// <summary>
        /// When true, a separate mail with Betreff_PWD and body_PWD goes to An before the main
        /// mail, with no CC and no attachments.
        /// </summary>
        public bool Send_PWD { get; set; }
        private string Fehlermeldung = "";
        public string Betreff_PWD { get; set; }

        private string licensed = Class_lizenc_check.check_licence();

        /// <summary>
        /// fertig ends the loop in worker_DoWork and erfolg tells the completion handler whether
        /// the main mail was sent; both are written on the worker thread and read only after the
        /// worker has finished.
        /// </summary>
        private bool fertig = false;
        private bool erfolg = false;

        /// <summary>
        /// Every SMTP setting comes from the "mail_params" section of this file, read afresh for
        /// each client.
        /// </summary>
        ClassMSMSettings MSMConfig = new ClassMSMSettings(AppDomain.CurrentDomain.BaseDirectory + "settings\\settings.xml");
        ClassLogFile Log = new ClassLogFile();
        string install_dir = AppDomain.CurrentDomain.BaseDirectory;
        private System.ComponentModel.BackgroundWorker worker_mail = new System.ComponentModel.BackgroundWorker();

        public Window1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers are attached here and the worker is started at once, so sending begins as soon
        /// as the window loads.
        /// </summary>
        private void email_senden_Loaded(object sender, RoutedEventArgs e)
        {
            worker_mail.WorkerSupportsCancellation = true;
            worker_mail.WorkerReportsProgress = true;
            worker_mail.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker_mail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            worker_mail.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread after worker_DoWork returns; both branches close the window, so
        /// OutputParam is the only way the result reaches the caller.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Example: an exception in either send sets erfolg to false, so OutputParam becomes
            // that exception's message.
            if ((e.Cancelled == true) | (erfolg == false))
            {
                OutputParam = this.Fehlermeldung;
                GC.Collect();
                this.Close();
            }
            else
            {
                OutputParam = "OK";
                GC.Collect();
                this.Close();
            }
        }

        /// <summary>
        /// The loop body runs once in practice, because both the success path and the catch set
        /// fertig to true.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while ((worker_mail.CancellationPending != true) && (fertig != true))
            {
                try
                {
                    if (this.Send_PWD == true)
                    {
                        using (System.Net.Mail.SmtpClient client_pwd = new System.Net.Mail.SmtpClient())
                        {
                            password_verschluesselt_alt = MSMConfig.GetValue("mail_params", "SMTPPassword");
                            SMTPPassword = "";
                            // Each character code of the stored value is lowered by 2, so a stored
                            // "cd" yields "ab"; an empty stored value yields an empty password.
                            for (int i = 0; i < password_verschluesselt_alt.Length; ++i)
                            {
                                SMTPPassword = SMTPPassword + (Char)(password_verschluesselt_alt[i] - 2);
                            }

                            string SMTPPort_String = MSMConfig.GetValue("mail_params", "SMTPPort");
                            // Convert.ToInt32 throws FormatException for non-numeric text, which
                            // the catch below reports, and returns 0 for a null string.
                            SMTPPort = System.Convert.ToInt32(SMTPPort_String);

                            // Only "keinen" and "STARTTLS" are recognised; any other value leaves
                            // EnableSsl at the client's default of false.
                            if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "keinen")
                            {
                                client_pwd.EnableSsl = false;
                            }
                            else if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "STARTTLS")
                            {
                                client_pwd.EnableSsl = true;
                            }
                            client_pwd.Port = SMTPPort;
                            client_pwd.Host = MSMConfig.GetValue("mail_params", "SMTPServerAdress");
                            // Timeout is in milliseconds, so this is roughly 27.8 hours; the
                            // blocking Send runs on the worker thread, not the UI thread.
                            client_pwd.Timeout = 100000000;
                            client_pwd.UseDefaultCredentials = false;
                            string SMTPUser = MSMConfig.GetValue("mail_params", "SMTPUser");
                            client_pwd.Credentials = new NetworkCredential(SMTPUser, SMTPPassword);

                            System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress(MSMConfig.GetValue("mail_params", "SMTPSenderAdress"), MSMConfig.GetValue("mail_params", "SMTPName"));
                            using (System.Net.Mail.MailMessage mail_password = new System.Net.Mail.MailMessage())
                            {
                                mail_password.From = from;
                                // MailAddressCollection.Add parses the string, so An may hold
                                // several comma-separated addresses; an invalid one throws and
                                // lands in the catch.
                                mail_password.To.Add(this.An);

                                mail_password.Subject = this.Betreff_PWD;
                                mail_password.IsBodyHtml = true;
                                mail_password.Body = this.body_PWD;

                                // This mail is sent before the main one, so if the main mail fails
                                // afterwards, this one has already gone out even though the result
                                // is an error.
                                client_pwd.Send(mail_password);
                            }
                        }
                    }

                    // The main mail is always sent, with its client configured from the same
                    // settings independently of the optional first mail.
                    using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient())
                    {
                        password_verschluesselt_alt = MSMConfig.GetValue("mail_params", "SMTPPassword");
                        SMTPPassword = "";
                        for (int i = 0; i < password_verschluesselt_alt.Length; ++i)
                        {
                            SMTPPassword = SMTPPassword + (Char)(password_verschluesselt_alt[i] - 2);
                        }

                        string SMTPPort_String = MSMConfig.GetValue("mail_params", "SMTPPort");
                        SMTPPort = System.Convert.ToInt32(SMTPPort_String);

                        if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "keinen")
                        {
                            client.EnableSsl = false;
                        }
                        else if (MSMConfig.GetValue("mail_params", "SMTPCrypt") == "STARTTLS")
                        {

                            client.EnableSsl = true;
                        }
                        client.Port = SMTPPort;
                        client.Host = MSMConfig.GetValue("mail_params", "SMTPServerAdress");
                        client.Timeout = 100000000;
                        client.UseDefaultCredentials = false;
                        string SMTPUser = MSMConfig.GetValue("mail_params", "SMTPUser");
                        client.Credentials = new NetworkCredential(SMTPUser, SMTPPassword);

                        System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress(MSMConfig.GetValue("mail_params", "SMTPSenderAdress"), MSMConfig.GetValue("mail_params", "SMTPName"));
                        using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
                        {
                            // An empty CC string leaves the mail without a CC recipient.
                            if (this.CC != "")
                                mail.CC.Add(this.CC);
                            mail.To.Add(this.An);

                            mail.From = from;

                            mail.Subject = this.Betreff;
                            mail.IsBodyHtml = true;
                            mail.Body = this.Mail;

                            // Every file in the temp folder under the install directory is
                            // attached; a missing folder throws DirectoryNotFoundException, so the
                            // main mail is not sent.
                            System.IO.DirectoryInfo di_an = new System.IO.DirectoryInfo(install_dir + @"\temp");
                            foreach (System.IO.FileInfo fi_an in di_an.GetFiles())
                            {
                                mail.Attachments.Add(new System.Net.Mail.Attachment(this.install_dir + @"\temp\" + fi_an.Name));
                            }

                            client.Send(mail);
                        }

                        // Reached only after Send returned without an exception.
                        erfolg = true;
                        fertig = true;
                        worker_mail.Dispose();
                    }
                }
                catch (Exception eFehler)
                {
                    // Any exception from reading settings, building either mail or sending ends
                    // the loop with erfolg false, and its message becomes OutputParam.
                    Fehlermeldung = eFehler.Message;
                    fertig = true;
                    erfolg = false;
                    worker_mail.Dispose();
                }
            }
        }
    }
}
