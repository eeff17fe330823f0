/*
 * Stand-in for the EO.Pdf library (namespaces EO.Pdf.Drawing and EO.Pdf.Contents): the font,
 * point, matrix and text layer that a BeforeRenderPage handler adds to a page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace EO.Pdf.Drawing
{
    public class PdfFont
    {
        public PdfFont(string name, float size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; private set; }

        public float Size { get; private set; }
    }

    public struct PdfPoint
    {
        public PdfPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; private set; }

        public float Y { get; private set; }
    }

    /// <summary>A PDF transformation matrix [a b c d e f], starting as the identity.</summary>
    public class PdfMatrix
    {
        internal float[] Elements = { 1, 0, 0, 1, 0, 0 };

        /// <summary>Rotates counter-clockwise by the given degrees.</summary>
        public void Rotate(float angle)
        {
            double r = angle * Math.PI / 180;
            float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
            float[] m = Elements;
            Elements = new float[] { cos * m[0] + sin * m[2], cos * m[1] + sin * m[3], cos * m[2] - sin * m[0], cos * m[3] - sin * m[1], m[4], m[5] };
        }
    }
}

namespace EO.Pdf.Contents
{
    using EO.Pdf.Drawing;

    public enum PdfTextPositionMode
    {
        CurrentLine
    }

    public class PdfTextContent
    {
        public PdfTextContent(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public PdfTextPositionMode PositionMode { get; set; }

        /// <summary>Where the text starts, in points, in the layer's rotated space.</summary>
        public PdfPoint Offset { get; set; }
    }

    public class PdfTextLayer
    {
        public PdfFont Font { get; set; } = new PdfFont("Helvetica", 12);

        public Color NonStrokingColor { get; set; } = Color.Black;

        public PdfMatrix GfxMatrix { get; } = new PdfMatrix();

        public List<PdfTextContent> Contents { get; } = new List<PdfTextContent>();
    }
}
