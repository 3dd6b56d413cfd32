/*
 * Tests the markup conversions that run without WPF: RTF to HTML, XAML to HTML and HTML to XAML.
 * The XAML and HTML theories run each conversion once through a MarkupConverter instance and once
 * through the static converter with the other flag. That way both output forms are compared as
 * exact strings.
 */
using System.Text.RegularExpressions;
using MarkupConverter;
using Xunit;

namespace VeldeFen.Tests {
    /// <summary>
    /// Tests der Konverter, die ohne WPF laufen (RTF nach HTML, XAML nach HTML, HTML nach XAML).
    /// </summary>
    public class MarkupConverterTests {
        /// <summary>
        /// The WPF presentation namespace. The XAML input must use it, and the root of the produced
        /// XAML must carry it.
        /// </summary>
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void ConvertRtfToHtml_KeepsTextAndBold() {
            // A minimal RTF document in which only "Welt" is inside a bold group.
            string rtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\pard Hallo {\b Welt}\par}";

            string html = new MarkupConverter.MarkupConverter().ConvertRtfToHtml( rtf );

            Assert.Contains( "Hallo", html );
            // The pattern accepts either b or strong, and the backreference requires the closing
            // tag to match the opening one.
            Assert.Matches( new Regex( @"<(b|strong)>Welt</\1>" ), html );
        }

        [Theory]
        [InlineData( false )]
        [InlineData( true )]
        public void ConvertXamlToHtml_KeepsParagraphsAndBold( bool asFullDocument ) {
            // The second paragraph is bold only through FontWeight on a Span. It must turn into
            // the same b element as the Bold element. Its "&amp;" must stay escaped in the HTML.
            string xaml = "<FlowDocument xmlns=\"" + Presentation + "\">"
                + "<Paragraph><Run>Hallo </Run><Bold>Welt</Bold></Paragraph>"
                + "<Paragraph><Span FontWeight=\"Bold\">A &amp; B</Span></Paragraph>"
                + "</FlowDocument>";

            // MarkupConverter übergibt false, true nur über den statischen Konverter.
            string html = asFullDocument
                ? HtmlFromXamlConverter.ConvertXamlToHtml( xaml, true )
                : new MarkupConverter.MarkupConverter().ConvertXamlToHtml( xaml );

            string fragment = "<p>Hallo <b>Welt</b></p><p><b>A &amp; B</b></p>";
            // The full-document form only wraps the fragment in html and body, with no whitespace
            // in between.
            Assert.Equal( asFullDocument ? "<html><body>" + fragment + "</body></html>" : fragment, html );
        }

        [Theory]
        [InlineData( true, "FlowDocument" )]
        [InlineData( false, "Section" )]
        public void ConvertHtmlToXaml_KeepsParagraphsAndBold( bool asFlowDocument, string root ) {
            // The newline between the elements must be dropped. The div must become a Paragraph
            // just like the p, and strong must become Bold.
            string html = "<html><body><p>Hallo <b>Welt</b></p>\n<div><strong>A &amp; B</strong></div></body></html>";

            // MarkupConverter übergibt true, false nur über den statischen Konverter.
            string xaml = asFlowDocument
                ? new MarkupConverter.MarkupConverter().ConvertHtmlToXaml( html )
                : HtmlToXamlConverter.ConvertHtmlToXaml( html, false );

            // Text becomes Run elements with a Text attribute. Only the root element differs:
            // FlowDocument or Section.
            Assert.Equal(
                "<" + root + " xmlns=\"" + Presentation + "\">"
                + "<Paragraph><Run Text=\"Hallo \" /><Bold><Run Text=\"Welt\" /></Bold></Paragraph>"
                + "<Paragraph><Bold><Run Text=\"A &amp; B\" /></Bold></Paragraph>"
                + "</" + root + ">",
                xaml );
        }
    }
}
