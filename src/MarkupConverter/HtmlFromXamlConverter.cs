using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace MarkupConverter {
    /// <summary>
    /// Konvertiert XAML (FlowDocument oder Section) in HTML. Verwendet nur System.Xml und keine
    /// Typen von WPF.
    /// </summary>
    public static class HtmlFromXamlConverter {
        /// <summary>
        /// Konvertiert XAML in HTML.
        /// </summary>
        /// <param name="xamlText">Dieser String enthält den umzuwandelnden Text im XAML-Format.</param>
        /// <param name="asFullDocument">true liefert ein ganzes HTML-Dokument, false nur ein HTML-Fragment.</param>
        /// <returns>Gibt den konvertierten Text als HTML-String zurück.</returns>
        public static string ConvertXamlToHtml( string xamlText, bool asFullDocument ) {
            // Leerraum bleibt erhalten, damit Leerzeichen zwischen Inline-Elementen nicht verloren gehen.
            XElement root = XElement.Parse( xamlText, LoadOptions.PreserveWhitespace );
            StringBuilder html = new StringBuilder();
            if ( asFullDocument ) {
                html.Append( "<html><body>" );
            }
            AddChildren( html, root );
            if ( asFullDocument ) {
                html.Append( "</body></html>" );
            }
            return html.ToString();
        }

        /// <summary>
        /// Hängt den Inhalt eines XAML-Elements als HTML an.
        /// </summary>
        private static void AddChildren( StringBuilder html, XElement element ) {
            foreach ( XNode node in element.Nodes() ) {
                if ( node is XText ) {
                    html.Append( WebUtility.HtmlEncode( ( (XText)node ).Value ) );
                } else if ( node is XElement ) {
                    AddElement( html, (XElement)node );
                }
            }
        }

        /// <summary>
        /// Hängt ein XAML-Element als HTML an. Unbekannte Elemente (z.B. Section) erzeugen kein
        /// eigenes Tag, nur ihr Inhalt wird übernommen.
        /// </summary>
        private static void AddElement( StringBuilder html, XElement element ) {
            string name = element.Name.LocalName;
            List<string> tags = new List<string>();
            switch ( name ) {
                case "LineBreak":
                    html.Append( "<br>" );
                    return;
                case "Paragraph":
                    tags.Add( "p" );
                    break;
                case "Bold":
                    tags.Add( "b" );
                    break;
                case "Italic":
                    tags.Add( "i" );
                    break;
                case "Underline":
                    tags.Add( "u" );
                    break;
                case "List":
                    tags.Add( (string)element.Attribute( "MarkerStyle" ) == "Decimal" ? "ol" : "ul" );
                    break;
                case "ListItem":
                    tags.Add( "li" );
                    break;
                case "Hyperlink":
                    tags.Add( "a" );
                    break;
            }
            // Formatierung über Attribute gibt es bei Run und Span.
            if ( name == "Run" || name == "Span" ) {
                if ( (string)element.Attribute( "FontWeight" ) == "Bold" ) {
                    tags.Add( "b" );
                }
                if ( (string)element.Attribute( "FontStyle" ) == "Italic" ) {
                    tags.Add( "i" );
                }
                if ( (string)element.Attribute( "TextDecorations" ) == "Underline" ) {
                    tags.Add( "u" );
                }
            }
            string navigateUri = (string)element.Attribute( "NavigateUri" );
            foreach ( string tag in tags ) {
                if ( tag == "a" && navigateUri != null ) {
                    html.Append( "<a href=\"" ).Append( WebUtility.HtmlEncode( navigateUri ) ).Append( "\">" );
                } else {
                    html.Append( '<' ).Append( tag ).Append( '>' );
                }
            }
            // Ein Run trägt seinen Text entweder im Attribut Text oder als Inhalt.
            if ( name == "Run" ) {
                html.Append( WebUtility.HtmlEncode( (string)element.Attribute( "Text" ) ) );
            }
            AddChildren( html, element );
            for ( int i = tags.Count - 1; i >= 0; i-- ) {
                html.Append( "</" ).Append( tags[i] ).Append( '>' );
            }
        }
    }
}
