/*
 * Hands an email to the local mail client through Simple MAPI. Recipients and attachment paths are
 * collected in lists, and SendMailPopup copies them into unmanaged arrays of MapiRecipDesc and
 * MapiFileDesc, points a MapiMessage at them and calls MAPISendMail with the compose dialog
 * enabled. The finally block releases every array and the strings inside it, whether the call
 * returns or throws. The return code is kept in letzterFehler, which GetLastError turns into text.
 * The lists are never cleared, so a second SendMailPopup call on the same instance includes
 * everything added before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SendFileTo
{
    /// <summary>
    /// Übergibt eine Email über Simple MAPI (MAPISendMail in MAPI32.DLL) an den lokal
    /// installierten Emailclient. Dessen Dialog wird angezeigt, der Nutzer versendet dort selbst.
    /// </summary>
    class MAPI
    {
        // Empfänger und Anhänge werden gesammelt und erst in SendMailPopup übergeben
        private List<string> empfaenger = new List<string>();
        /// <summary>
        /// Runs in parallel to empfaenger: entry i gives the class of recipient i, and both Add
        /// methods append to both lists so their counts stay equal.
        /// </summary>
        private List<int> empfaengerArt = new List<int>();         // MAPI_TO oder MAPI_CC je Empfänger
        private List<string> anhaenge = new List<string>();
        /// <summary>
        /// Stays 0 until SendMailPopup has run once.
        /// </summary>
        private int letzterFehler = 0;

        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;

        // Namen der Simple MAPI Rückgabewerte 0 bis 26 (aus MAPI.h), 7 ist nicht belegt
        private static readonly string[] fehlerNamen = {
            "OK", "MAPI_USER_ABORT", "MAPI_E_FAILURE", "MAPI_E_LOGON_FAILURE", "MAPI_E_DISK_FULL",
            "MAPI_E_INSUFFICIENT_MEMORY", "MAPI_E_ACCESS_DENIED", null, "MAPI_E_TOO_MANY_SESSIONS",
            "MAPI_E_TOO_MANY_FILES", "MAPI_E_TOO_MANY_RECIPIENTS", "MAPI_E_ATTACHMENT_NOT_FOUND",
            "MAPI_E_ATTACHMENT_OPEN_FAILURE", "MAPI_E_ATTACHMENT_WRITE_FAILURE", "MAPI_E_UNKNOWN_RECIPIENT",
            "MAPI_E_BAD_RECIPTYPE", "MAPI_E_NO_MESSAGES", "MAPI_E_INVALID_MESSAGE", "MAPI_E_TEXT_TOO_LARGE",
            "MAPI_E_INVALID_SESSION", "MAPI_E_TYPE_NOT_SUPPORTED", "MAPI_E_AMBIGUOUS_RECIPIENT",
            "MAPI_E_MESSAGE_IN_USE", "MAPI_E_NETWORK_FAILURE", "MAPI_E_INVALID_EDITFIELDS",
            "MAPI_E_INVALID_RECIPS", "MAPI_E_NOT_SUPPORTED"
        };

        /// <summary>
        /// The same text becomes both the display name and, with the "SMTP:" prefix, the address of
        /// the recipient.
        /// </summary>
        public void AddRecipientTo(string address)
        {
            empfaenger.Add(address);
            empfaengerArt.Add(MAPI_TO);
        }

        public void AddRecipientCC(string address)
        {
            empfaenger.Add(address);
            empfaengerArt.Add(MAPI_CC);
        }

        /// <summary>
        /// Only the path is stored; the file name shown to the client is taken from it in
        /// SendMailPopup with Path.GetFileName.
        /// </summary>
        public void AddAttachment(string path)
        {
            anhaenge.Add(path);
        }

        /// <summary>
        /// Öffnet den Sendedialog des Emailclients (mit Anmeldung, falls nötig) und gibt den
        /// Simple MAPI Rückgabewert zurück: 0 = übergeben, 1 = Abbruch durch den Nutzer usw.
        /// Fehlt MAPI32.DLL, wirft der Aufruf eine DllNotFoundException.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            MapiMessage nachricht = new MapiMessage();
            nachricht.subject = subject;
            nachricht.noteText = body;

            // Unmanaged sizes, used as the stride between array elements; in a 32-bit process
            // every field of MapiRecipDesc takes 4 bytes, so it is 24 bytes and recipient i=2
            // starts 48 bytes into the block.
            int groesseEmpfaenger = Marshal.SizeOf(typeof(MapiRecipDesc));
            int groesseAnhang = Marshal.SizeOf(typeof(MapiFileDesc));
            // IntPtr.Zero marks an array that was not allocated: the finally block frees only
            // non-zero ones, and with no recipients or attachments the message gets a null pointer
            // and a count of 0.
            IntPtr empfaengerListe = IntPtr.Zero;
            IntPtr anhangListe = IntPtr.Zero;
            try
            {
                // Empfänger als Array von MapiRecipDesc in nicht verwaltetem Speicher
                if (empfaenger.Count > 0)
                {
                    empfaengerListe = Marshal.AllocHGlobal(groesseEmpfaenger * empfaenger.Count);
                    for (int i = 0; i < empfaenger.Count; i++)
                    {
                        MapiRecipDesc r = new MapiRecipDesc();
                        r.recipClass = empfaengerArt[i];
                        r.name = empfaenger[i];
                        r.address = "SMTP:" + empfaenger[i];           // Form [Adresstyp][Adresse]
                        // false because the freshly allocated memory holds no earlier structure
                        // whose strings would have to be freed first.
                        Marshal.StructureToPtr(r, empfaengerListe + i * groesseEmpfaenger, false);
                    }
                }
                // Anhänge als Array von MapiFileDesc, Position -1 = vom Client bestimmt
                if (anhaenge.Count > 0)
                {
                    anhangListe = Marshal.AllocHGlobal(groesseAnhang * anhaenge.Count);
                    for (int i = 0; i < anhaenge.Count; i++)
                    {
                        MapiFileDesc f = new MapiFileDesc();
                        f.position = -1;
                        f.pathName = anhaenge[i];
                        f.fileName = Path.GetFileName(anhaenge[i]);
                        Marshal.StructureToPtr(f, anhangListe + i * groesseAnhang, false);
                    }
                }
                nachricht.recipCount = empfaenger.Count;
                nachricht.recips = empfaengerListe;
                nachricht.fileCount = anhaenge.Count;
                nachricht.files = anhangListe;

                // A zero session lets MAPI create one, MAPI_LOGON_UI allows it to show a logon
                // prompt, and MAPI_DIALOG opens the client's compose window instead of sending
                // directly.
                letzterFehler = MAPISendMail(IntPtr.Zero, IntPtr.Zero, nachricht, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                return letzterFehler;
            }
            finally
            {
                // DestroyStructure gibt die von StructureToPtr angelegten Zeichenketten frei
                if (empfaengerListe != IntPtr.Zero)
                {
                    // DestroyStructure frees the ANSI strings that StructureToPtr allocated for
                    // each element; FreeHGlobal alone would release only the array.
                    for (int i = 0; i < empfaenger.Count; i++) Marshal.DestroyStructure(empfaengerListe + i * groesseEmpfaenger, typeof(MapiRecipDesc));
                    Marshal.FreeHGlobal(empfaengerListe);
                }
                if (anhangListe != IntPtr.Zero)
                {
                    for (int i = 0; i < anhaenge.Count; i++) Marshal.DestroyStructure(anhangListe + i * groesseAnhang, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(anhangListe);
                }
            }
        }

        /// <summary>
        /// Letzter Rückgabewert als Text, z.B. "OK [0]" oder "MAPI_USER_ABORT [1]".
        /// </summary>
        public string GetLastError()
        {
            // Values outside 0..26 and the unused value 7 fall through to the generic text, so 26
            // gives "MAPI_E_NOT_SUPPORTED [26]" while 7 gives "MAPI Fehler [7]".
            if (letzterFehler >= 0 && letzterFehler < fehlerNamen.Length && fehlerNamen[letzterFehler] != null)
            {
                return fehlerNamen[letzterFehler] + " [" + letzterFehler + "]";
            }
            return "MAPI Fehler [" + letzterFehler + "]";
        }

        /// <summary>
        /// The DLL is loaded on the first call, which is why a missing MAPI32.DLL surfaces only in
        /// SendMailPopup.
        /// </summary>
        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        // Strukturen aus MAPI.h (ULONG = 32 Bit, Zeiger = IntPtr), Zeichenketten als ANSI
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            /// <summary>
            /// The field order has to match MAPI.h exactly, because the sequential layout is what
            /// MAPISendMail reads; string fields left unset are passed as null pointers.
            /// </summary>
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            /// <summary>
            /// No entry ID is passed (eIDSize 0), so the client resolves the recipient from the
            /// name and address text.
            /// </summary>
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string pathName;
            public string fileName;
            /// <summary>
            /// Left as IntPtr.Zero, so no file type is given for the attachment.
            /// </summary>
            public IntPtr fileType;
        }
    }
}
