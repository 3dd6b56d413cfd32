/*
 * Checks the license while this window is open, doing the network work on a BackgroundWorker so
 * the UI stays responsive. The worker probes the license server, retries once, and then either
 * fetches the license string or records a connection failure. When the worker finishes, the
 * handler on the UI thread either shuts the application down or turns field 9 of the license
 * string into the lizenz status, and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;
using System.Net;

namespace VeldeFen
{
    /// <summary>
    /// Interaktionslogik für Window_License_Check.xaml
    /// </summary>
    public partial class Window_License_Check : Window
    {
        /// <summary>
        /// Holds "false", "Gesperrt", "update" or "true"; it stays null when the server is
        /// unreachable or the license string has fewer than ten fields.
        /// </summary>
        public string lizenz { get; set; }
        
        public Window_License_Check()
        {
            InitializeComponent();
        }

        private BackgroundWorker worker_lizenz_check = new BackgroundWorker();

        /// <summary>
        /// Set on the worker thread and read in RunWorkerCompleted, which runs only after DoWork
        /// has returned.
        /// </summary>
        bool abbruch_verbindung = false;
        bool fertig = false;

        string licensed = "";
        ClassLogFile Log = new ClassLogFile();
            
        private void Window_Lizenz_Check_Loaded(object sender, RoutedEventArgs e)
        {
            worker_lizenz_check.WorkerSupportsCancellation = true;
            worker_lizenz_check.WorkerReportsProgress = true;
            worker_lizenz_check.DoWork += new DoWorkEventHandler(worker_lizenz_check_DoWork);
            worker_lizenz_check.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_lizenz_check_RunWorkerCompleted);
            // Started from Loaded, so RunWorkerCompleted is raised back on the window's UI thread,
            // where showing the message box and calling Close are allowed.
            worker_lizenz_check.RunWorkerAsync();
        }
       
        private void worker_lizenz_check_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every branch below sets fertig, so the loop body runs once: a probe, one retry if it
            // fails, then either the license fetch or the failure flag. The fixed waits add up to
            // at most 2.5 + 0.5 seconds twice, which is 6 seconds plus request time.
            while (worker_lizenz_check.CancellationPending == false && fertig == false)
            {
                bool res = false;

                try
                {
                    Thread.Sleep(2500);
                    res = CheckForInternetConnection();
                    Thread.Sleep(500);
                }
                catch
                { }

                if (res == false)
                {
                    try
                    {
                        Thread.Sleep(2500);
                        res = CheckForInternetConnection();
                        Thread.Sleep(500);

                    }
                    catch { }

                    if (res == false)
                    {
                        abbruch_verbindung = true;
                        fertig = true;
                    }

                   else
                   {
                       licensed = Class_lizenc_check.check_licence();
                       fertig = true;
                   }

                }
                else
                {
                    licensed = Class_lizenc_check.check_licence();
                    fertig = true;
                }

            }
        }

        private void worker_lizenz_check_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (abbruch_verbindung == true)
            {
                System.Windows.MessageBox.Show("Es konnte keine Verbindung zum atCrypt Lizensierungsserver hergestellt werden!\n\natCrypt kann ohne Internetverbindung nicht gestartet werden.\nBitte prüfen Sie Ihre Internetverbindung und starten den atCrypt erneut.", "atCrypt Fehler - Keine Internetverebindung!", MessageBoxButton.OK, MessageBoxImage.Error);
                Log.EintragFehler("Keine Verbindung zum Lizensierungsserver! atCrypt wird beendet.");
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                string[] feld_daten = licensed.Split(';');
                if (feld_daten.Length > 9)
                {
                    // Field 9 selects the status. "Update" becomes lowercase "update", and any
                    // value not listed, such as "true" or an empty field, becomes "true".
                    if (feld_daten[9] == "false")
                        lizenz = "false";

                    else if (feld_daten[9] == "Gesperrt")
                        lizenz = "Gesperrt";
                    else if (feld_daten[9] == "Update")
                        lizenz = "update";
                    else lizenz = "true";
                }
            }

            // Close runs on both paths, including after Shutdown has been requested.
            Close();
           
         
        }

        public static bool CheckForInternetConnection()
        {
            try
            {
                // The server counts as reachable if its address can be opened for reading. The
                // stream is disposed at once, and any exception, such as a DNS or HTTP error,
                // returns false.
                using (var client = new WebClient())
                using (client.OpenRead(Class_lizenc_check.Lizenzserver))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        
    }
}
