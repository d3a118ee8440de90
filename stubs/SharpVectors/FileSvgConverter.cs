// Replacement for SharpVectors' FileSvgConverter, written from the callers in GraphicalEditor, ImageExhibition and DrawShape: Convert
// reads an SVG file with the Svg package and writes a XAML file whose root is a WPF DrawingGroup with one
// GeometryDrawing (geometry, fill, stroke) per visible shape, in document order, which the callers read
// back with XamlReader.Load. Only standard WPF types are written.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Xml;
using SharpVectors.Renderers.Wpf;
using Svg;

namespace SharpVectors.Converters
{
    public class FileSvgConverter
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public FileSvgConverter(WpfDrawingSettings settings)
        {
        }

        /// <summary>Writes the shapes of the SVG file as a XAML DrawingGroup; false when the SVG can't be read.</summary>
        public bool Convert(string svgFileName, string xamlFileName)
        {
            SvgDocument document;
            try { document = SvgDocument.Open<SvgDocument>(svgFileName); }
            catch (Exception) { return false; }
            using (ISvgRenderer renderer = SvgRenderer.FromNull())
            using (XmlWriter writer = XmlWriter.Create(xamlFileName, new XmlWriterSettings { Indent = true }))
            {
                renderer.SetBoundable(document);
                writer.WriteStartElement("DrawingGroup", Presentation);
                WriteShapes(writer, document, new Matrix(), renderer);
                writer.WriteEndElement();
            }
            return true;
        }

        // Groups and nested svg elements are walked with their transforms; definitions, markers, uses and
        // images are left out.
        private static void WriteShapes(XmlWriter writer, SvgElement parent, Matrix parentMatrix, ISvgRenderer renderer)
        {
            foreach (SvgElement element in parent.Children)
            {
                if (element.Display == "none")
                    continue;
                Matrix matrix = parentMatrix.Clone();
                if (element.Transforms != null)
                    matrix.Multiply(element.Transforms.GetMatrix());
                if (element is SvgGroup || element is SvgFragment)
                    WriteShapes(writer, element, matrix, renderer);
                else if ((element is SvgPathBasedElement && !(element is SvgMarker)) || element is SvgText)
                {
                    SvgVisualElement shape = (SvgVisualElement)element;
                    GraphicsPath path = shape.Path(renderer);
                    if (!shape.Visible || path.PointCount == 0)
                        continue;
                    float[] m = matrix.Elements;
                    float scale = (float)Math.Sqrt(Math.Abs(m[0] * m[3] - m[1] * m[2]));
                    writer.WriteStartElement("GeometryDrawing", Presentation);
                    string fill = Colour(shape.Fill, shape.FillOpacity * shape.Opacity, shape, Color.Black);
                    if (fill != null)
                        writer.WriteAttributeString("Brush", fill);
                    writer.WriteAttributeString("Geometry", Geometry(path, matrix, shape.FillRule));
                    string stroke = Colour(shape.Stroke, shape.StrokeOpacity * shape.Opacity, shape, Color.Empty);
                    if (stroke != null)
                    {
                        writer.WriteStartElement("GeometryDrawing.Pen", Presentation);
                        writer.WriteStartElement("Pen", Presentation);
                        writer.WriteAttributeString("Brush", stroke);
                        writer.WriteAttributeString("Thickness", (shape.StrokeWidth.ToDeviceValue(renderer, UnitRenderingType.Other, shape) * scale).ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        // A plain colour, or a gradient's first stop colour, as #AARRGGBB. An unset paint is the initial one
        // (black for a fill, none for a stroke); none and pattern paints give no brush.
        private static string Colour(SvgPaintServer paint, float opacity, SvgElement element, Color initial)
        {
            Color c = initial;
            SvgGradientServer gradient = SvgDeferredPaintServer.TryGet<SvgGradientServer>(paint, element);
            while (gradient != null && gradient.Stops.Count == 0)
                gradient = SvgDeferredPaintServer.TryGet<SvgGradientServer>(gradient.InheritGradient, element);
            if (gradient != null)
            {
                c = gradient.Stops[0].GetColor(element);
                opacity *= gradient.Stops[0].StopOpacity;
            }
            else if (paint != null && paint != SvgPaintServer.NotSet)
            {
                SvgColourServer colour = SvgDeferredPaintServer.TryGet<SvgColourServer>(paint, element);
                c = colour == null || paint == SvgPaintServer.None ? Color.Empty : colour.Colour;
            }
            if (c.IsEmpty)
                return null;
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)Math.Round(c.A * opacity), c.R, c.G, c.B);
        }

        // The path in WPF's path mini-language, its points moved by the element's transforms.
        private static string Geometry(GraphicsPath path, Matrix matrix, SvgFillRule fillRule)
        {
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            matrix.TransformPoints(points);
            StringBuilder data = new StringBuilder(fillRule == SvgFillRule.EvenOdd ? "F0" : "F1");
            for (int i = 0; i < points.Length; i++)
            {
                int type = types[i] & 0x07;
                if (type == 3)
                {
                    data.Append(" C");
                    for (int j = i; j < i + 3; j++)
                        data.Append(' ').Append(Point(points[j]));
                    i += 2;
                }
                else
                    data.Append(type == 0 ? " M " : " L ").Append(Point(points[i]));
                if ((types[i] & 0x80) != 0)
                    data.Append(" Z");
            }
            return data.ToString();
        }

        private static string Point(PointF point)
        {
            return point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture);
        }
    }
}
