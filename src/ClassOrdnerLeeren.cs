/*
 * Empties a directory but keeps the directory itself. leere clears the read-only flag across the
 * whole tree, deletes each subdirectory with its contents, and then deletes the files left at the
 * top level. It logs the first entry it cannot delete and returns "fehler" at once. Otherwise it
 * returns "ok", also when the directory was already empty.
 */
using System;
using System.IO;


namespace VeldeFen {
    class ClassOrdnerLeeren {
        private string pfad;
        private string ergebnis;

        public ClassOrdnerLeeren( string pfad ) {
            this.pfad = pfad;
        }

        /// <summary>
        /// Static, so it works only from its argument and not from the fields set by the
        /// constructor.
        /// </summary>
        public static string leere( string pfad ) {

            ClassLogFile Log = new ClassLogFile();


            int anzahl_dateien = Directory.GetFiles( pfad ).Length;
            int anzahl_ordner = Directory.GetDirectories( pfad ).Length;
            // Any entry at the top level enters the deletion, for example 0 files and 2 folders.
            if( anzahl_dateien >= 1 | anzahl_ordner >= 1 ) {

                DirectoryInfo directoryinfo = new DirectoryInfo( pfad );
                if( Directory.Exists( pfad ) ) {
                    // Read-only entries would make the deletes below fail, so the flag is cleared
                    // first.
                    UpdateFileAttributes( directoryinfo );

                    foreach( string Ordner_ in Directory.GetDirectories( pfad, "*.*", SearchOption.AllDirectories ) ) {
                        if( !Directory.Exists( Ordner_ ) ) {
                            continue;                                          // Bereits mit dem übergeordneten Ordner gelöscht
                        }
                        try {
                           
                            Directory.Delete(Ordner_, true);
                        } 
                        
                        catch( Exception e ) {
                        
                           Log.EintragFehler("Verzeichnis \"" + Ordner_ + "\" im Verzeichnis \"" + pfad + "\" konnte nicht gelöscht werden! Ursache: " + e.Message);
                           // Returning here leaves the remaining entries in place, and entries
                           // already deleted stay deleted.
                           return "fehler";
                        }
                    }
                    // The subdirectories are gone by now, so this search finds only the top-level
                    // files.
                    foreach( string datei_ in Directory.GetFiles( pfad, "*.*", SearchOption.AllDirectories ) ) {
                        try {
                            File.SetAttributes( datei_, FileAttributes.Normal ); // Wertet die Attribute der Datei im aktuellen Pfad aus und legt sie fest.
                            File.Delete( datei_ );                             // Löscht die aktuelle Datei
                        }
                        catch( Exception e ) {
                            Log.EintragFehler("Ordner leeren -> Datei \"" + datei_ + "\" im Verzeichnis \"" + pfad + "\" konnte nicht gelöscht werden! Ursache: " + e.Message);
                            return "fehler";
                        }
                        
                    }
                    return "ok";

                }
            }
            return "ok";

        }
        /// <summary>
        /// Methode zur zurücksetzen der Attribute von Verzeichnissen zur löschung.
        /// </summary>
        private static void UpdateFileAttributes( DirectoryInfo dInfo ) {
            // The mask removes only ReadOnly, so ReadOnly|Hidden becomes Hidden.
            dInfo.Attributes = dInfo.Attributes & ~FileAttributes.ReadOnly;
            foreach( FileInfo fi in dInfo.GetFiles() ) {

                fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
            }
            foreach( DirectoryInfo di in dInfo.GetDirectories() ) {
                // Recursion reaches every nested level below the starting folder.
                UpdateFileAttributes( di );
            }
        }
    }
}
