using System;

namespace MarkupConverter {
    /// <summary>
    /// Klasse zur Implementierung der Schnittstelle IMarkupConverter, welche
    /// alle Konvertierungsmöglichkeiten beinhaltet.
    /// </summary>
    public class MarkupConverter : IMarkupConverter {
        /// <summary>
        /// Konvertiert XAML in HTML.
        /// </summary>
        /// <param name="xamlText">Dieser String enthält den umzuwandelnden Text im XAML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        public string ConvertXamlToHtml( string xamlText ) {
            // Every method hands the text unchanged to a static converter, so that converter
            // decides what happens on null or malformed input. This direction passes false as the
            // second argument and the HTML-to-XAML direction passes true. Keep the two flags as
            // they are.
            return HtmlFromXamlConverter.ConvertXamlToHtml( xamlText, false );
        }
        /// <summary>
        /// Konvertiert HTML in XAML
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        public string ConvertHtmlToXaml( string htmlText ) {
            return HtmlToXamlConverter.ConvertHtmlToXaml( htmlText, true );
        }
        /// <summary>
        /// Konvertiert RTF in HTML
        /// </summary>
        /// <param name="rtfText">Dieser String enthält den umzuwandelnden Text im RTF-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        public string ConvertRtfToHtml( string rtfText ) {
            // The RTF and HTML conversions take no extra flag.
            return RtfToHtmlConverter.ConvertRtfToHtml( rtfText );
        }
        /// <summary>
        /// Konvertiert HTML in RTF
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <returns>Gibt den konvertierten Text als String zurück.</returns>
        public string ConvertHtmlToRtf( string htmlText ) {
            return HtmlToRtfConverter.ConvertHtmlToRtf( htmlText );
        }
    }
}
