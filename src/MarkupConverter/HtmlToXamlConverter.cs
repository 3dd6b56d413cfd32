using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace MarkupConverter {
    /// <summary>
    /// Konvertiert HTML in XAML (FlowDocument oder Section). Das HTML wird mit HtmlAgilityPack
    /// gelesen, das XAML mit XElement geschrieben, so dass Texte maskiert werden.
    /// </summary>
    public static class HtmlToXamlConverter {
        /// <summary>
        /// Namensraum der WPF-Elemente im XAML.
        /// </summary>
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Konvertiert HTML in XAML.
        /// </summary>
        /// <param name="htmlText">Dieser String enthält den umzuwandelnden Text im HTML-Format.</param>
        /// <param name="asFlowDocument">true liefert ein FlowDocument als Wurzelelement, false eine Section.</param>
        /// <returns>Gibt den konvertierten Text als XAML-String zurück.</returns>
        public static string ConvertHtmlToXaml( string htmlText, bool asFlowDocument ) {
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml( htmlText );
            XElement root = new XElement( Presentation + ( asFlowDocument ? "FlowDocument" : "Section" ) );
            AddBlocks( root, html.DocumentNode.ChildNodes );
            // Ohne Einrückung, da XAML Leerraum zwischen Inline-Elementen als Text liest.
            return root.ToString( SaveOptions.DisableFormatting );
        }

        /// <summary>
        /// Hängt HTML-Knoten als Blöcke an. Inhalt außerhalb eines Blocks kommt in einen Paragraph.
        /// </summary>
        private static void AddBlocks( XElement container, IEnumerable<HtmlNode> nodes ) {
            XElement paragraph = null;
            foreach ( HtmlNode node in nodes ) {
                switch ( node.Name ) {
                    case "html":
                    case "body":
                    case "p":
                    case "div":
                        // Neuer Block: Der Inhalt beginnt einen eigenen Paragraph.
                        paragraph = null;
                        AddBlocks( container, node.ChildNodes );
                        break;
                    case "ul":
                    case "ol":
                        paragraph = null;
                        container.Add( CreateList( node ) );
                        break;
                    case "head":
                    case "style":
                    case "script":
                        break;
                    default:
                        // Leerraum zwischen Blöcken erzeugt keinen Paragraph.
                        if ( node.NodeType == HtmlNodeType.Text && paragraph == null && string.IsNullOrWhiteSpace( node.InnerText ) ) {
                            break;
                        }
                        if ( node.NodeType == HtmlNodeType.Text || node.NodeType == HtmlNodeType.Element ) {
                            if ( paragraph == null ) {
                                paragraph = new XElement( Presentation + "Paragraph" );
                                container.Add( paragraph );
                            }
                            AddInline( paragraph, node );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Erzeugt aus ul bzw. ol eine List mit einem ListItem je li.
        /// </summary>
        private static XElement CreateList( HtmlNode node ) {
            XElement list = new XElement( Presentation + "List" );
            if ( node.Name == "ol" ) {
                list.SetAttributeValue( "MarkerStyle", "Decimal" );
            }
            foreach ( HtmlNode child in node.ChildNodes ) {
                if ( child.Name == "li" ) {
                    XElement listItem = new XElement( Presentation + "ListItem" );
                    AddBlocks( listItem, child.ChildNodes );
                    list.Add( listItem );
                }
            }
            return list;
        }

        /// <summary>
        /// Hängt einen HTML-Knoten als Inline-Element an. Unbekannte Elemente werden weggelassen,
        /// ihr Inhalt wird übernommen.
        /// </summary>
        private static void AddInline( XElement parent, HtmlNode node ) {
            if ( node.NodeType == HtmlNodeType.Text ) {
                // Leerraum wie im Browser zusammenfassen, danach Entitäten auflösen (&nbsp; bleibt erhalten).
                string text = HtmlEntity.DeEntitize( Regex.Replace( node.InnerText, "[ \t\r\n\f]+", " " ) );
                if ( text.Length > 0 ) {
                    // Text als Attribut, denn XAML kürzt Leerraum am Rand von Elementinhalt.
                    parent.Add( new XElement( Presentation + "Run", new XAttribute( "Text", text ) ) );
                }
                return;
            }
            XElement element;
            switch ( node.Name ) {
                case "br":
                    parent.Add( new XElement( Presentation + "LineBreak" ) );
                    return;
                case "head":
                case "style":
                case "script":
                    return;
                case "b":
                case "strong":
                    element = new XElement( Presentation + "Bold" );
                    break;
                case "i":
                case "em":
                    element = new XElement( Presentation + "Italic" );
                    break;
                case "u":
                    element = new XElement( Presentation + "Underline" );
                    break;
                case "a":
                    element = new XElement( Presentation + "Hyperlink" );
                    element.SetAttributeValue( "NavigateUri", HtmlEntity.DeEntitize( node.GetAttributeValue( "href", null ) ) );
                    break;
                default:
                    element = parent;
                    break;
            }
            if ( element != parent ) {
                parent.Add( element );
            }
            foreach ( HtmlNode child in node.ChildNodes ) {
                AddInline( element, child );
            }
        }
    }
}
