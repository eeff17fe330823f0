/*
 * Stand-in for the EO.Pdf library (namespace EO.Pdf): a plain HTML-to-PDF renderer. It writes the
 * text of the HTML in Helvetica inside the output area, over as many pages as the text needs, the
 * header and footer text on every page, and the text layers a BeforeRenderPage handler adds. No
 * styles, images or tables are laid out. The licence check refuses every key, so each page carries
 * a notice that it was made unlicensed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EO.Pdf.Contents;

namespace EO.Pdf
{
    public static class Runtime
    {
        /// <summary>
        /// Stands for the licence check and refuses every key: the renderer stays unlicensed.
        /// </summary>
        public static void AddLicense(string key)
        {
        }
    }

    /// <summary>Page sizes in inches.</summary>
    public static class PdfPageSizes
    {
        public static readonly SizeF A4 = new SizeF(8.27f, 11.69f);
    }

    public class PdfPage
    {
        public List<PdfTextLayer> Contents { get; } = new List<PdfTextLayer>();
    }

    public class PdfPageEventArgs : EventArgs
    {
        internal PdfPageEventArgs(PdfPage page)
        {
            Page = page;
        }

        public PdfPage Page { get; private set; }
    }

    public delegate void PdfPageEventHandler(object sender, PdfPageEventArgs e);

    /// <summary>Sizes and areas are in inches; the defaults are the stand-in's own.</summary>
    public class HtmlToPdfOptions
    {
        public SizeF PageSize { get; set; } = new SizeF(8.5f, 11f);

        public RectangleF OutputArea { get; set; } = new RectangleF(1f, 1f, 6.5f, 9f);

        public string HeaderHtmlFormat { get; set; }

        public string FooterHtmlFormat { get; set; }

        public PdfPageEventHandler BeforeRenderPage { get; set; }
    }

    public static class HtmlToPdf
    {
        private const float FontSize = 10, Leading = 12, SmallSize = 8;

        private const string Notice = "Made by an unlicensed copy of the HTML to PDF renderer.";

        /// <summary>
        /// Stored but never read by this stub, so conversions here run one after another whatever
        /// it is set to; in EO.Pdf it limits how many conversions run at the same time.
        /// </summary>
        public static int MaxConcurrentTaskCount { get; set; } = 1;

        /// <summary>Shared by every conversion, so it keeps what an earlier caller set.</summary>
        public static HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();

        public static void ConvertHtml(string html, Stream stream)
        {
            float pageWidth = Options.PageSize.Width * 72, pageHeight = Options.PageSize.Height * 72;
            RectangleF area = Options.OutputArea;
            float left = area.X * 72, top = pageHeight - area.Y * 72, bottom = top - area.Height * 72;

            List<string> lines = new List<string>();
            foreach (string line in HtmlText(html))
                lines.AddRange(Wrap(line, area.Width * 72));
            int perPage = Math.Max(1, (int)((top - bottom) / Leading));
            int total = Math.Max(1, (lines.Count + perPage - 1) / perPage);

            List<string> pages = new List<string>();
            for (int number = 1; number <= total; number++)
            {
                StringBuilder content = new StringBuilder();
                if (Options.BeforeRenderPage != null)
                {
                    PdfPage page = new PdfPage();
                    Options.BeforeRenderPage(null, new PdfPageEventArgs(page));
                    foreach (PdfTextLayer layer in page.Contents)
                        DrawLayer(content, layer);
                }

                DrawText(content, 6, 4, pageHeight - 8, Notice);
                string header = PageText(Options.HeaderHtmlFormat, number, total);
                DrawText(content, SmallSize, (pageWidth - Width(header, SmallSize)) / 2, top + 4, header);
                string footer = PageText(Options.FooterHtmlFormat, number, total);
                DrawText(content, SmallSize, (pageWidth - Width(footer, SmallSize)) / 2, bottom - 4 - SmallSize, footer);

                int first = (number - 1) * perPage;
                for (int i = first; i < Math.Min(lines.Count, first + perPage); i++)
                    DrawText(content, FontSize, left, top - (i - first + 1) * Leading, lines[i]);
                pages.Add(content.ToString());
            }

            WritePdf(stream, pageWidth, pageHeight, pages);
        }

        /// <summary>
        /// The text of the HTML: white space folded, head, script and style dropped, block
        /// elements and br as line breaks, other tags dropped and entities decoded.
        /// </summary>
        private static List<string> HtmlText(string html)
        {
            string text = Regex.Replace(html ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\b[^>]*>|</?(p|div|h[1-6]|tr|li|ul|ol|table|title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));

            List<string> lines = new List<string>();
            foreach (string line in text.Split('\n'))
                if (line.Trim().Length > 0)
                    lines.Add(line.Trim());
            return lines;
        }

        private static string PageText(string format, int number, int total)
        {
            if (string.IsNullOrEmpty(format))
                return "";
            format = format.Replace("{page_number}", number.ToString()).Replace("{total_pages}", total.ToString());
            return string.Join(" ", HtmlText(format));
        }

        /// <summary>Approximate Helvetica width, in points.</summary>
        private static float Width(string text, float size)
        {
            float width = 0;
            foreach (char c in text)
                width += c == ' ' ? 0.28f : char.IsUpper(c) ? 0.67f : 0.52f;
            return width * size;
        }

        private static List<string> Wrap(string line, float width)
        {
            List<string> result = new List<string>();
            string current = "";
            foreach (string word in line.Split(' '))
            {
                string next = current.Length == 0 ? word : current + " " + word;
                if (current.Length > 0 && Width(next, FontSize) > width)
                {
                    result.Add(current);
                    next = word;
                }
                current = next;
            }
            result.Add(current);
            return result;
        }

        private static string Number(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>A PDF string literal; characters outside Latin-1 become '?'.</summary>
        private static string Literal(string text)
        {
            StringBuilder sb = new StringBuilder("(");
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                    sb.Append('\\');
                sb.Append(c > 255 ? '?' : c);
            }
            return sb.Append(')').ToString();
        }

        private static void DrawText(StringBuilder content, float size, float x, float y, string text)
        {
            if (text.Length > 0)
                content.AppendFormat("BT /F1 {0} Tf {1} {2} Td {3} Tj ET\n", Number(size), Number(x), Number(y), Literal(text));
        }

        private static void DrawLayer(StringBuilder content, PdfTextLayer layer)
        {
            Color color = layer.NonStrokingColor;
            content.Append("q ");
            content.Append(string.Join(" ", Array.ConvertAll(layer.GfxMatrix.Elements, Number))).Append(" cm ");
            content.AppendFormat("{0} {1} {2} rg\n", Number(color.R / 255f), Number(color.G / 255f), Number(color.B / 255f));
            foreach (PdfTextContent text in layer.Contents)
                DrawText(content, layer.Font.Size, text.Offset.X, text.Offset.Y, text.Text);
            content.Append("Q\n");
        }

        private static void WritePdf(Stream stream, float pageWidth, float pageHeight, List<string> pages)
        {
            List<string> objects = new List<string>();
            string kids = "";
            for (int i = 0; i < pages.Count; i++)
                kids += (4 + 2 * i) + " 0 R ";
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Number(pageWidth) + " " + Number(pageHeight)
                    + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + pages[i].Length + " >>\nstream\n" + pages[i] + "endstream");
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
