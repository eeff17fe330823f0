using System;
using System.IO;
using System.Linq;
using System.Text;
using EO.Pdf;
using Evnedex.IO.Interop.PDF;
using Xunit;

namespace Evnedex.Tests
{
    /// <summary>
    /// HtmlToPdf.Options is static and keeps what an earlier call set, so each test checks only
    /// what its own call set.
    /// </summary>
    public class PdfTests
    {
        private const string StyleSheet =
            "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
            "<xsl:output method='html'/><xsl:template match='/'><html><body>" +
            "<xsl:for-each select='//regel'><p>Regel: <xsl:value-of select='.'/></p></xsl:for-each>" +
            "</body></html></xsl:template></xsl:stylesheet>";

        /// <summary>The PDF, read as the Latin-1 text its uncompressed streams are.</summary>
        private static string Convert(int whichOne, int regels = 1)
        {
            string xsl = Path.GetTempFileName();
            File.WriteAllText(xsl, StyleSheet);
            // The XML holds "&amp;", so the drawn text has a plain "&", as in "(Regel: r1 & z)".
            string xml = "<zaak>" + string.Concat(Enumerable.Range(1, regels).Select(i => $"<regel>r{i} &amp; z</regel>")) + "</zaak>";
            try
            {
                byte[] pdf = new EvnedexXMLtoPDF().XMLtoPDF(xsl, xml, whichOne);
                Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
                return Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            }
            finally
            {
                // In finally, so the temp file is removed even when the conversion or the header
                // assert throws.
                File.Delete(xsl);
            }
        }

        [Fact]
        public void LayoutZeroChangesNoPageOption()
        {
            string header = HtmlToPdf.Options.HeaderHtmlFormat;
            var size = HtmlToPdf.Options.PageSize;
            string pdf = Convert(0);
            Assert.Contains("(Regel: r1 & z)", pdf);
            Assert.Contains("(Made by an unlicensed", pdf);
            Assert.Equal(header, HtmlToPdf.Options.HeaderHtmlFormat);
            Assert.Equal(size, HtmlToPdf.Options.PageSize);
        }

        [Fact]
        public void LayoutOneSetsA4AndNoHeader()
        {
            string header = HtmlToPdf.Options.HeaderHtmlFormat;
            string pdf = Convert(1);
            // A4 in points: 8.27 × 72 = 595.44 and 11.69 × 72 = 841.68.
            Assert.Contains("/MediaBox [0 0 595.44 841.68]", pdf);
            Assert.Equal(header, HtmlToPdf.Options.HeaderHtmlFormat);
        }

        [Fact]
        public void LayoutTwoNumbersItsPages()
        {
            // Seventy regels are more than one page holds, so the footer is expected to number two
            // pages and the last regel to appear.
            string pdf = Convert(2, 70);
            Assert.Contains("(Verzoekschrift WSNP ex art. 284 Fw.)", pdf);
            Assert.Contains("(Pagina 1 van 2)", pdf);
            Assert.Contains("(Pagina 2 van 2)", pdf);
            Assert.Contains("(Regel: r70 & z)", pdf);
        }

        [Fact]
        public void LayoutThreeMarksTheDraft()
        {
            string pdf = Convert(3);
            Assert.Contains("(*CONCEPT* Verzoekschrift WSNP ex art. 284 Fw. *CONCEPT*)", pdf);
            Assert.Contains("(*CONCEPT* Pagina 1 van 1 *CONCEPT*)", pdf);
            // The layer's matrix turns it 45 degrees (0.707 is the cosine and sine of 45 degrees),
            // and its fill colour is a grey with equal red, green and blue parts.
            Assert.Contains("0.707 0.707 -0.707 0.707 0 0 cm 0.827 0.827 0.827 rg", pdf);
            Assert.Contains("BT /F1 100 Tf 300 100 Td ( CONCEPT ) Tj ET", pdf);

            // The watermark must not carry over through the static Options: a layout 2 or layout 1
            // run right after a layout 3 run must not contain it.
            Assert.DoesNotContain("( CONCEPT )", Convert(2));
            Convert(3);
            Assert.DoesNotContain("( CONCEPT )", Convert(1));
        }

        [Fact]
        public void MissingStyleSheetThrowsBeforePageOptionsChange()
        {
            // Set to null first, so the test can show that the stylesheet failure is thrown before
            // the header is set.
            HtmlToPdf.Options.HeaderHtmlFormat = null;
            Assert.ThrowsAny<Exception>(() => new EvnedexXMLtoPDF().XMLtoPDF("/no/such/sheet.xsl", "<zaak/>", 2));
            Assert.Null(HtmlToPdf.Options.HeaderHtmlFormat);
        }
    }
}
