namespace MarkupConverter {
    /// <summary>
    /// Konvertiert RTF in HTML mit Hilfe der Bibliothek RtfPipe.
    /// </summary>
    public static class RtfToHtmlConverter {
        /// <summary>
        /// Konvertiert RTF in HTML.
        /// </summary>
        /// <param name="rtfText">Dieser String enthält den umzuwandelnden Text im RTF-Format.</param>
        /// <returns>Gibt den konvertierten Text als HTML-String zurück.</returns>
        public static string ConvertRtfToHtml( string rtfText ) {
            return RtfPipe.Rtf.ToHtml( rtfText );
        }
    }
}
