using System;
using System.IO;
using System.Configuration;

using System.Xml;
using System.Xml.Xsl;

using EO.Pdf;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;
using EO.Base;

using Evnedex.Diagnostics;

namespace Evnedex.IO.Interop.PDF
{ 
   public class EvnedexXMLtoPDF
   {
      public EvnedexXMLtoPDF()
      {
         Evnedex.Diagnostics.Log.AppendLine("constructor EvnedexXMLtoPDF", LogCategory.Trace);
         // Only the exact value "1" turns on EO logging; any other non-empty value is ignored.
         String EOBaseLogFileOn = ConfigurationManager.AppSettings["EOBaseLogFileOn"];
         if (!String.IsNullOrEmpty(EOBaseLogFileOn))
         {
            if (EOBaseLogFileOn == "1")
            {
               Evnedex.Diagnostics.Log.AppendLine("AppSettings->EOBaseLogFileOn");
               Evnedex.Diagnostics.Log.AppendLine("  Set EO.Base.Runtime.LogFileName=AllegroEO.log ", LogCategory.Trace, LogLevel.Info);
               EO.Base.Runtime.LogFileName = @"C:\temp\AllegroEO.log";
               Evnedex.Diagnostics.Log.AppendLine("  EO.Base.Runtime.LogFileName=" + EO.Base.Runtime.LogFileName, LogCategory.Trace, LogLevel.Info);
            }
         }
         EO.Pdf.Runtime.AddLicense("YOUR_EO_PDF_LICENSE_KEY");
      }

   #region EXAMPLE HOW TO OVERRIDE A PDF PAGE BEFORE RENDERING
      /// <summary>
      /// Draws a rotated light-gray " CONCEPT " text at an offset of (300, 100) on each page as a
      /// draft watermark.
      /// </summary>
      void BeforeRenderPageConcept(object sender, PdfPageEventArgs e)
      {
         //PdfTextLayer
         PdfTextLayer textLayer = new PdfTextLayer();
         textLayer.Font = new PdfFont("Arial", 100);
         textLayer.NonStrokingColor = System.Drawing.Color.LightGray;
         textLayer.GfxMatrix.Rotate(45);

         //PdfTextContent        
         PdfTextContent content = new PdfTextContent(" CONCEPT ");
         content.PositionMode = PdfTextPositionMode.Offset;
         content.Offset = new PdfPoint(300, 100);
         textLayer.Contents.Add(content);

         //Add to the page
         e.Page.Contents.Add(textLayer);
      }
   #endregion

      /// <summary>
      /// WhichOne picks the layout: 1 sets A4 with a reduced output area, 2 uses print media with
      /// plain header and footer, 3 adds CONCEPT text to both and the watermark; any other value
      /// renders with the current shared options.
      /// </summary>
      public byte[] XMLtoPDF(String StyleSheet, String XML, int WhichOne)
      {
         Evnedex.Diagnostics.Log.AppendLine("->XMLToPDF(" + WhichOne + ")");
         Evnedex.Diagnostics.Log.AppendLine($"Stylesheet: {StyleSheet}");
         EO.Base.Runtime.EnableCrashReport = false;
   #region populate PDF-specific HTML formatting options
         
      // enable CrashDataAvailable to get and save debug info, attached once however often this runs
      EO.Base.Runtime.CrashDataAvailable -= new EO.Base.CrashDataEventHandler(Runtime_CrashDataAvailable);
      EO.Base.Runtime.CrashDataAvailable += new EO.Base.CrashDataEventHandler(Runtime_CrashDataAvailable);

      // Load XSLT
      XslCompiledTransform xslt = new XslCompiledTransform();
      Evnedex.Diagnostics.Log.AppendLine("xslt created");
      xslt.Load(StyleSheet);
      Evnedex.Diagnostics.Log.AppendLine("xslt Loaded");

      // Creat XmlReader object from the input string
      StringWriter output = new StringWriter();
      StringReader sr = new StringReader(XML);
      XmlReader xr = XmlReader.Create(sr);

      // Transform
      xslt.Transform(xr, null, output);
      Evnedex.Diagnostics.Log.AppendLine("xslt Transformed");
      // HtmlToPDF
      // apply server config
      String MaxConcurrentTaskCount = ConfigurationManager.AppSettings["MaxConcurrentTaskCount"];
      if (!String.IsNullOrEmpty(MaxConcurrentTaskCount))
      {
         Evnedex.Diagnostics.Log.AppendLine("AppSettings->MaxConcurrentTaskCount (old value=" + HtmlToPdf.MaxConcurrentTaskCount + ")");
         // int.Parse throws on a non-numeric setting, which aborts the conversion before any PDF
         // is produced.
         HtmlToPdf.MaxConcurrentTaskCount = int.Parse(MaxConcurrentTaskCount);
      }
      Evnedex.Diagnostics.Log.AppendLine("EO.Pdf.HtmlToPdf.MaxConcurrentTaskCount=" + HtmlToPdf.MaxConcurrentTaskCount);

      // HtmlToPdf.Options is static, so settings made by an earlier call with another WhichOne
      // stay in effect for later calls unless overwritten.
      if (WhichOne == 1)
      {
         HtmlToPdf.Options.PageSize = PdfPageSizes.A4;
         // because portrait is largest, first take both values
         float sheetHeight = PdfPageSizes.A4.Height;
         float sheetWidth = PdfPageSizes.A4.Width;
         float sheetLeft = 0.3f; //Allegro Specifick
         float sheetTop = 0.3f; //Allegro Specifick
         float sheetRight = 0.5f; //Allegro Specifick
         float sheetBottom = 0.5f; //Allegro Specifick

         // OutputArea takes the full A4 sheet minus the margins on each side, so width is
         // sheetWidth - 0.8 and height is sheetHeight - 0.8.
         HtmlToPdf.Options.OutputArea = new System.Drawing.RectangleF(sheetLeft, sheetTop, sheetWidth - (sheetRight + sheetLeft), sheetHeight - (sheetTop + sheetBottom));
         Evnedex.Diagnostics.Log.AppendLine("Set EO.Pdf.HtmlToPdf.Options.OutputArea");
         // a watermark left on the shared options by a draft (3) goes
         HtmlToPdf.Options.BeforeRenderPage = null;
      }

      // CSS Media type
      if (WhichOne == 2 || WhichOne == 3)
      {
         HtmlToPdf.Options.UsePrintMedia = true;
         Evnedex.Diagnostics.Log.AppendLine("Set EO.Pdf.HtmlToPdf.Options.UsePrintMedia");

         // header and footer definition
         if (WhichOne == 3)
         {
            HtmlToPdf.Options.HeaderHtmlFormat = @"<div style='text-align:center'><n10>*CONCEPT* Verzoekschrift WSNP ex art. 284 Fw. *CONCEPT*</n10></div>";
            HtmlToPdf.Options.FooterHtmlFormat = "<div style='text-align:center'><n10>*CONCEPT* Pagina  {page_number} van {total_pages} *CONCEPT*</n10></div>";
         }
         else
         {
            HtmlToPdf.Options.HeaderHtmlFormat = @"<div style='text-align:center'><n10>Verzoekschrift WSNP ex art. 284 Fw.</n10></div>";
            HtmlToPdf.Options.FooterHtmlFormat = "<div style='text-align:center'><n10>Pagina  {page_number} van {total_pages}</n10></div>";
         }
         // The handler is assigned for 3 and removed for 2, so a draft's watermark does not stay on
         // the static options for later calls.
         HtmlToPdf.Options.BeforeRenderPage = WhichOne == 3 ? new PdfPageEventHandler(BeforeRenderPageConcept) : null;
      }

   #endregion
      MemoryStream stream = new MemoryStream();
      HtmlToPdf.ConvertHtml(output.ToString(), stream);
      Evnedex.Diagnostics.Log.AppendLine("<- XMLToPDF");
      // ToArray copies only the stream's Length, not the unused capacity of its backing array.
      return stream.ToArray();
   }
      /// <summary>Handles the CrashDataAvailable event of the Runtime control.</summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="EO.Base.CrashDataEventArgs"/> instance containing the event data.</param>
      static void Runtime_CrashDataAvailable( object sender, CrashDataEventArgs e )
      {
         // Millisecond timestamps keep crash files apart; the file lands in the process working
         // directory.
         string fileName = "EOcrash_" + DateTime.Now.ToString( "yyyyMMddHHmmssfff" ) + ".dat";
         File.WriteAllBytes( fileName, e.Data );
      }

   }
}
