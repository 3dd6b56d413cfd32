using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace MarkupConverter {
    /// <summary>
    /// Konvertiert HTML in RTF: zuerst nach XAML, dann über ein FlowDocument von WPF nach RTF.
    /// </summary>
    public static class HtmlToRtfConverter {
        /// <summary>
        /// Konvertiert HTML in RTF.
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <returns>Gibt den konvertierten Text als RTF-String zurück.</returns>
        public static string ConvertHtmlToRtf( string htmlText ) {
            // Mit true liefert der Konverter ein FlowDocument als Wurzelelement.
            string xamlText = HtmlToXamlConverter.ConvertHtmlToXaml( htmlText, true );
            FlowDocument document = (FlowDocument)XamlReader.Parse( xamlText );
            TextRange range = new TextRange( document.ContentStart, document.ContentEnd );
            using ( MemoryStream stream = new MemoryStream() ) {
                range.Save( stream, DataFormats.Rtf );
                return Encoding.UTF8.GetString( stream.ToArray() );
            }
        }
    }
}
