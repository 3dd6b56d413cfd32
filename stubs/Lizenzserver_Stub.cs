// Platzhalter für den Lizenzserver (kein Nachbau): ein kleiner HTTP-Server auf einer
// Loopback-Adresse, der jede Lizenzprüfung mit Status "false" und jede Lizenzsperre mit
// "fehler" ablehnt. Er erzeugt keine Lizenz und lässt keine Prüfung passieren; die Tests
// richten die Einstellung "Lizenzserver" auf ihn.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace VeldeFen.Stubs
{
    class Lizenzserver_Stub : IDisposable
    {
        private HttpListener listener = new HttpListener();

        /// <summary>
        /// Inhalt der zuletzt empfangenen Anfrage
        /// </summary>
        public string LetzteAnfrage { get; private set; }

        /// <summary>
        /// Startet den Server unter der Adresse, z. B. "http://127.0.0.1:48765/".
        /// </summary>
        public Lizenzserver_Stub(string adresse)
        {
            listener.Prefixes.Add(adresse);
            listener.Start();
            new Thread(Beantworten) { IsBackground = true }.Start();
        }

        private void Beantworten()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    LetzteAnfrage = reader.ReadToEnd();
                }
                // Sperre: immer abgelehnt; Prüfung: Datensatz mit zehn Feldern und Status "false"
                string antwort = context.Request.Url.AbsolutePath.EndsWith("/lock") ? "fehler" : ";;;;;;;;;false";
                byte[] daten = Encoding.UTF8.GetBytes(antwort);
                context.Response.ContentLength64 = daten.Length;
                context.Response.OutputStream.Write(daten, 0, daten.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
