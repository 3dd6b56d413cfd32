namespace MarkupConverter {
    /// <summary>
    /// Schnittstelle für die Konvertierung zwischen XAML, HTML und RTF.
    /// </summary>
    public interface IMarkupConverter {
        /// <summary>
        /// Konvertiert XAML in HTML.
        /// </summary>
        /// <param name="xamlText">Dieser String enthält den umzuwandelnden Text im XAML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        string ConvertXamlToHtml( string xamlText );
        /// <summary>
        /// Konvertiert HTML in XAML
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        string ConvertHtmlToXaml( string htmlText );
        /// <summary>
        /// Konvertiert RTF in HTML
        /// </summary>
        /// <param name="rtfText">Dieser String enthält den umzuwandelnden Text im RTF-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        string ConvertRtfToHtml( string rtfText );
        /// <summary>
        /// Konvertiert HTML in RTF
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        string ConvertHtmlToRtf( string htmlText );
    }
}
