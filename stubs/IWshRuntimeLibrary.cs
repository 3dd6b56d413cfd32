// Ersatz für die COM-Bibliothek des Windows Script Host (IWshRuntimeLibrary).
// Enthält nur die Member, die das Programm aufruft: WshShell.CreateShortcut und beim
// IWshShortcut TargetPath, IconLocation und Save(). Save() schreibt selbst eine Shell-
// Verknüpfung (.lnk) im Format MS-SHLLINK: ShellLinkHeader, LinkInfo, StringData.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string path);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass : WshShell
    {
        // Wie beim Original wird erst mit Save() etwas geschrieben.
        public object CreateShortcut(string path)
        {
            return new WshShortcutClass(path);
        }
    }

    internal sealed class WshShortcutClass : IWshShortcut
    {
        private readonly string pfad;

        public string TargetPath { get; set; }
        public string IconLocation { get; set; }

        public WshShortcutClass(string pfad)
        {
            this.pfad = pfad;
        }

        /// <summary>
        /// Schreibt die Verknüpfung nach pfad. Fehler beim Schreiben (z.B. Ordner fehlt, keine
        /// Rechte) werden nicht abgefangen, damit die Aufrufer ihre Meldung zeigen können.
        /// </summary>
        public void Save()
        {
            string ziel = TargetPath ?? "";
            string icon = IconLocation ?? "";
            int iconIndex = 0;
            int komma = icon.LastIndexOf(',');                  // WSH-Schreibweise "Pfad,Index"
            if (komma >= 0 && int.TryParse(icon.Substring(komma + 1), out iconIndex)) icon = icon.Substring(0, komma);

            // Attribute, Zeiten und Größe des Ziels, falls es existiert (sonst 0)
            int attribute = 0; long erstellt = 0, zugriff = 0, geschrieben = 0; int groesse = 0;
            FileSystemInfo info = null;
            if (Directory.Exists(ziel)) info = new DirectoryInfo(ziel);
            else if (File.Exists(ziel)) info = new FileInfo(ziel);
            if (info != null)
            {
                attribute = (int)info.Attributes;
                erstellt = info.CreationTimeUtc.ToFileTimeUtc();
                zugriff = info.LastAccessTimeUtc.ToFileTimeUtc();
                geschrieben = info.LastWriteTimeUtc.ToFileTimeUtc();
                if (info is FileInfo) groesse = (int)((FileInfo)info).Length;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // ShellLinkHeader (76 Bytes)
            w.Write(0x4C);                                                      // HeaderSize
            w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray()); // LinkCLSID
            w.Write(0x02 | 0x80 | (icon != "" ? 0x40 : 0));                     // HasLinkInfo | IsUnicode | HasIconLocation
            w.Write(attribute);
            w.Write(erstellt); w.Write(zugriff); w.Write(geschrieben);
            w.Write(groesse);
            w.Write(iconIndex);
            w.Write(1);                                                         // ShowCommand SW_SHOWNORMAL
            w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(0);       // HotKey, Reserved1-3

            // LinkInfo mit VolumeID und LocalBasePath (ANSI und Unicode), CommonPathSuffix leer
            byte[] volume = { 0x11, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 }; // Größe 17, DRIVE_FIXED, Seriennr. 0, leeres Label
            byte[] ansi = Encoding.Default.GetBytes(ziel + "\0");
            byte[] unicode = Encoding.Unicode.GetBytes(ziel + "\0");
            int kopf = 0x24;
            int basisOffset = kopf + volume.Length;
            int suffixOffset = basisOffset + ansi.Length;
            int basisUnicodeOffset = suffixOffset + 1;
            int suffixUnicodeOffset = basisUnicodeOffset + unicode.Length;
            w.Write(suffixUnicodeOffset + 2);                                   // LinkInfoSize
            w.Write(kopf);                                                      // LinkInfoHeaderSize
            w.Write(1);                                                         // VolumeIDAndLocalBasePath
            w.Write(kopf);                                                      // VolumeIDOffset
            w.Write(basisOffset);
            w.Write(0);                                                         // CommonNetworkRelativeLinkOffset
            w.Write(suffixOffset);
            w.Write(basisUnicodeOffset);
            w.Write(suffixUnicodeOffset);
            w.Write(volume); w.Write(ansi); w.Write((byte)0); w.Write(unicode); w.Write((short)0);

            // StringData ICON_LOCATION: Anzahl Zeichen, dann UTF-16 ohne Nullzeichen
            if (icon != "")
            {
                w.Write((short)icon.Length);
                w.Write(Encoding.Unicode.GetBytes(icon));
            }
            w.Write(0);                                                         // TerminalBlock
            w.Flush();

            File.WriteAllBytes(pfad, ms.ToArray());
        }
    }
}
