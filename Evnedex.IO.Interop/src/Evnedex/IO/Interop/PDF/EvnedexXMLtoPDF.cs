/*
 * Converts XML case data into PDF bytes in two steps: XslCompiledTransform applies the stylesheet
 * to make HTML text, then EO.Pdf's HtmlToPdf renders that text into an in-memory stream. The
 * constructor registers the EO license, and when the EOBaseLogFileOn setting is "1" it also sends
 * EO's log to a file. XMLtoPDF sets the page size, output area, header, footer and the per-page
 * watermark handler on HtmlToPdf.Options before ConvertHtml runs. WhichOne picks the layout, and
 * BeforeRenderPageConcept is attached only for value 3; values 1 and 2 remove it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Configuration;
using EO.Base;
using EO.Pdf;

using Evnedex;
using Evnedex.Diagnostics;
using Evnedex.IO;

using EO.Pdf.Contents;
using System.Drawing;
using EO.Pdf.Drawing;

namespace Evnedex.IO.Interop.PDF
{
    /// <summary>
    /// Transforms XML with an XSL stylesheet and renders the result into a PDF.
    /// </summary>
    public class EvnedexXMLtoPDF
    {
        /// <summary>
        ///  constructor
        /// </summary>
        public EvnedexXMLtoPDF()
        {
            Log.AppendLine("constructor EvnedexXMLtoPDF");

            // controlled in web.config or app.config
            string EOBaseLogFileOn = ConfigurationManager.AppSettings["EOBaseLogFileOn"];
            // Only the exact string "1" turns on the file log; values such as "true" or "01" leave
            // EO's default logging unchanged.
            if (!string.IsNullOrEmpty(EOBaseLogFileOn) && EOBaseLogFileOn == "1")
            {
                Log.AppendLine("AppSettings->EOBaseLogFileOn");
                Log.AppendLine("  Set EO.Base.Runtime.LogFileName=AllegroEO.log ", LogCategory.General, LogLevel.Support);
                EO.Base.Runtime.LogFileName = "C:\\temp\\AllegroEO.log";
                Log.AppendLine("  EO.Base.Runtime.LogFileName=" + EO.Base.Runtime.LogFileName, LogCategory.General, LogLevel.Support);
            }

            EOLicense.AddLicense();
        }

        /// <summary>
        /// Draws a light grey " CONCEPT " in Arial at size 100, rotated 45 degrees, on every page.
        /// It is attached as BeforeRenderPage for draft output, so it is added before each page's
        /// HTML content is rendered.
        /// </summary>
        private void BeforeRenderPageConcept(object sender, EO.Pdf.PdfPageEventArgs e)
        {
            EO.Pdf.Contents.PdfTextLayer layer =
            new EO.Pdf.Contents.PdfTextLayer();
            layer.Font = new EO.Pdf.Drawing.PdfFont("Arial", 100);
            layer.NonStrokingColor = System.Drawing.Color.LightGray;
            layer.GfxMatrix.Rotate(45);
            EO.Pdf.Contents.PdfTextContent text = new EO.Pdf.Contents.PdfTextContent(" CONCEPT ")
            {
                PositionMode = EO.Pdf.Contents.PdfTextPositionMode.CurrentLine,
                Offset = new EO.Pdf.Drawing.PdfPoint(300, 100)
            };
            layer.Contents.Add(text);
            e.Page.Contents.Add(layer);
        }

        /// <summary>
        /// renders the XML into a PDF
        /// </summary>
        /// <param name="StyleSheet">string with full path to XSL</param>
        /// <param name="XML">the raw XML</param>
        /// <param name="WhichOne">which output model are we going to use
        ///  node 0=not known
        ///  node 1=Ligbeginselen
        ///  node 2=Verklaringen
        ///  node 3=Verklaringen as concept
        /// </param>
        /// <returns></returns>
        public byte[] XMLtoPDF(string StyleSheet, string XML, int WhichOne)
        {
            Log.AppendLine("->XMLToPDF(" + WhichOne.ToString() + ")");
            Log.AppendLine(string.Format("Stylesheet: {0}", StyleSheet));

            // we got them, this is enabled, so disable the crash reporter
            EO.Base.Runtime.EnableCrashReport = false;

            // Crash data that EO raises through this event is saved to a file by
            // Runtime_CrashDataAvailable; removing it first keeps it attached once, whatever the
            // number of calls.
            EO.Base.Runtime.CrashDataAvailable -=
                     new CrashDataEventHandler(Runtime_CrashDataAvailable);
            EO.Base.Runtime.CrashDataAvailable +=
                     new CrashDataEventHandler(Runtime_CrashDataAvailable);

            XslCompiledTransform xslt = new XslCompiledTransform();
            Log.AppendLine("xslt created");
            
            // Load reads and compiles the stylesheet from the given path, so a missing or invalid
            // file throws here, before any page option changes.
            xslt.Load(StyleSheet);
            Log.AppendLine("xslt Loaded");
            
            StringWriter output = new StringWriter();
            XmlReader reader = XmlReader.Create(new StringReader(XML));
            // The transform writes straight into the StringWriter, and its text becomes the HTML
            // passed to ConvertHtml.
            xslt.Transform(reader, null, output);
            Log.AppendLine("xslt Transformed");
            
            // controlled in web.config or app.config
            string MaxConcurrentTaskCount = ConfigurationManager.AppSettings["MaxConcurrentTaskCount"];
            // If the setting is absent or empty, the library's current limit is kept; a
            // non-numeric value makes int.Parse throw FormatException.
            if(!string.IsNullOrEmpty(MaxConcurrentTaskCount))
            {
                Log.AppendLine("AppSettings->MaxConcurrentTaskCount (old value=" + EO.Pdf.HtmlToPdf.MaxConcurrentTaskCount.ToString() + ")" );
                EO.Pdf.HtmlToPdf.MaxConcurrentTaskCount = int.Parse(MaxConcurrentTaskCount);
            }
            Log.AppendLine("EO.Pdf.HtmlToPdf.MaxConcurrentTaskCount=" + EO.Pdf.HtmlToPdf.MaxConcurrentTaskCount.ToString());

            // Value 1 sets only the page size and output area. Value 2 adds the plain header and
            // footer, and value 3 adds the CONCEPT-marked ones plus the watermark. Any other
            // value, such as 0, changes no page options.
            if (WhichOne == 1) 
            {
                // Ligbeginselen
                EO.Pdf.HtmlToPdf.Options.PageSize = EO.Pdf.PdfPageSizes.A4;
                float PageHeight = EO.Pdf.PdfPageSizes.A4.Height;
                float PageWidth = EO.Pdf.PdfPageSizes.A4.Width;
                // margins
                float topMargin = 0.3f;
                float bottomMargin = 0.3f;
                float rightMargin = 0.5f;
                // The output area below is the page minus the margins: A4 width minus 1.0 (0.5 +
                // 0.5) and A4 height minus 0.6 (0.3 + 0.3), in the units PdfPageSizes.A4 uses.
                float leftMargin = 0.5f;

                // define m Output Area
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(
                    leftMargin,
                    topMargin,
                    PageWidth - (rightMargin + leftMargin),
                    PageHeight - (topMargin + bottomMargin));
                Log.AppendLine("Set EO.Pdf.HtmlToPdf.Options.OutputArea");
                // The options are shared by every call: a watermark left by a draft goes.
                EO.Pdf.HtmlToPdf.Options.BeforeRenderPage = null;
            }

            else if (WhichOne == 2 || WhichOne == 3)
            {
                // Verklaringen
                EO.Pdf.HtmlToPdf.Options.PageSize = EO.Pdf.PdfPageSizes.A4;
                float PageHeight = EO.Pdf.PdfPageSizes.A4.Height;
                float PageWidth = EO.Pdf.PdfPageSizes.A4.Width;
                // margins
                float topMargin = 0.3f;
                float bottomMargin = 0.3f;
                float rightMargin = 0.5f;
                float leftMargin = 0.5f;
                // define m Output Area
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(
                    leftMargin,
                    topMargin,
                    PageWidth - (rightMargin + leftMargin),
                    PageHeight - (topMargin + bottomMargin));
                Log.AppendLine("Set EO.Pdf.HtmlToPdf.Options.OutputArea");

                // EO.Pdf fills in the {page_number} and {total_pages} placeholders for each page,
                // so the second page of five reads "Pagina  2 van 5".
                if (WhichOne == 3)
                {

                    EO.Pdf.HtmlToPdf.Options.HeaderHtmlFormat = "<div style='text-align:center'><n10>*CONCEPT* Verzoekschrift WSNP ex art. 284 Fw. *CONCEPT*</n10></div>";
                    EO.Pdf.HtmlToPdf.Options.FooterHtmlFormat = "<div style='text-align:center'><n10>*CONCEPT* Pagina  {page_number} van {total_pages} *CONCEPT*</n10></div>";
                }
                else
                {
                    EO.Pdf.HtmlToPdf.Options.HeaderHtmlFormat =
                        "<div style='text-align:center'><n10>" +
                        "Verzoekschrift WSNP ex art. 284 Fw." +
                        "</n10></div>";

                    EO.Pdf.HtmlToPdf.Options.FooterHtmlFormat =
                        "<div style='text-align:center'><n10>" +
                        "Pagina  {page_number} van {total_pages}" +
                        "</n10></div>";
                }

                if (WhichOne == 3)
                {
                    // This assigns the handler rather than adding it, so it replaces any
                    // BeforeRenderPage callback set earlier on these options.
                    EO.Pdf.HtmlToPdf.Options.BeforeRenderPage = new PdfPageEventHandler(BeforeRenderPageConcept);
                }
                else
                {
                    EO.Pdf.HtmlToPdf.Options.BeforeRenderPage = null;
                }
            }

            MemoryStream stream = new MemoryStream();
            // The HTML is rendered only here, with the options set above; ToArray copies the whole
            // stream whatever its position.
            EO.Pdf.HtmlToPdf.ConvertHtml(output.ToString(), stream);
            Log.AppendLine("<- XMLToPDF");
            return stream.ToArray();
        }

        /// <summary>
        /// The file name holds the time down to the millisecond: "EOcrash_", then 17 digits, then
        /// ".dat". The name is relative, so it resolves against the process's current directory.
        /// </summary>
        private static void Runtime_CrashDataAvailable(object sender, EO.Base.CrashDataEventArgs e)
        {
            File.WriteAllBytes("EOcrash_" + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            + ".dat", e.Data);
        }
    }
}
