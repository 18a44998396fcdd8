/*
 * Builds the WPF shapes that stand for tree nodes in a grid-based diagram: a bordered rectangle or
 * a 15-by-15 diamond, each tagged with its TreeNodeModel and placed in a given grid row and
 * column. Both builders follow the same steps. They set a top and bottom margin, a gray one-pixel
 * stroke and a 300 ms tooltip delay. They then fill the shape with a white-to-color vertical
 * gradient through FillColor, or with a tiled diagonal hatch through FillStartTimeElementColor
 * when displayStartElement is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Control
{
    /// <summary>
    /// Drawing square or Prismatic nodes
    /// </summary>
    public class DrawingForNode
    {
        /// <summary>
        /// Drawing retangle in Grid
        /// </summary>
        /// <param name="height">Height</param>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <param name="topMargin">Top margin</param>
        /// <param name="bottomMargin">Bottom margin</param>
        /// <param name="node">Tree node</param>
        /// <param name="displayStartElement">Whether to display start element</param>
        /// <returns>Retangle</returns>
        public static Rectangle DrawingRect(double height, int row, int column, double topMargin, double bottomMargin, TreeNodeModel node, bool displayStartElement = false)
        {
            // Only top and bottom are set, so the shape is offset vertically inside its cell while
            // its left and right edges stay flush with the cell.
            Thickness margin = new Thickness(0, topMargin, 0, bottomMargin);

            // Height is fixed by the caller, while horizontal stretch lets the width follow the
            // column width.
            Rectangle rectangle = new Rectangle
            {
                StrokeThickness = 1.0,
                Stroke = Brushes.Gray,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = height
            };
            // This fill is used only when displayStartElement is false. DrawingPrism repeats the
            // same value, so both shapes get the same gradient.
            Color color = Color.FromRgb(217, 241, 255);

            // The hatch replaces the gradient entirely, and the gray stroke is kept either way.
            if (displayStartElement)
            {
                FillStartTimeElementColor(rectangle);
            }
            else
            {
                FillColor(rectangle, color);
            }

            rectangle.Margin = margin;
            // Tag keeps a reference to the node, so handlers on the shape can reach the model it
            // was drawn from.
            rectangle.Tag = node;
            // The delay is in milliseconds. The tooltip content itself is not set here.
            ToolTipService.SetInitialShowDelay(rectangle, 300);

            // These are attached properties that only take effect once the caller adds the shape
            // to a Grid.
            Grid.SetColumn(rectangle, column);
            Grid.SetRow(rectangle, row);
            return rectangle;
        }

        /// <summary>
        /// Drawing prism
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <param name="topMargin">Top margin</param>
        /// <param name="bottomMargin">Bottom margin</param>
        /// <param name="node">Tree node</param>
        /// <param name="displayStartElement">Whether to display start element</param>
        /// <returns>Prism</returns>
        public static Polygon DrawingPrism(double x, double y, int row, int column, double topMargin, double bottomMargin, TreeNodeModel node, bool displayStartElement = false)
        {
            Thickness margin = new Thickness(0, topMargin, 0, bottomMargin);

            Polygon prism = new Polygon();
            // The four points form a diamond inside a 15-by-15 box whose top-left corner is (x,
            // y). For x = 0 and y = 0 the polygon runs (0, 7.5), (7.5, 0), (15, 7.5), (7.5, 15),
            // that is left, top, right, bottom.
            Point p1 = new Point(x + 7.5, y);
            Point p2 = new Point(x + 7.5, y + 15);
            Point p4 = new Point(x, y + 7.5);
            Point p5 = new Point(x + 15, y + 7.5);
            // A polygon joins its points in array order and closes back to the first, so listing
            // them around the edge gives a diamond rather than a crossed shape.
            Point[] points = { p4, p1, p5, p2 };

            prism.Points = new PointCollection(points);
            prism.Stroke = Brushes.Gray;
            prism.StrokeThickness = 1;
            // Unlike DrawingRect, no Height is set here. The size comes from the points, and the
            // margin shifts the diamond itself.
            prism.Margin = margin;
            ToolTipService.SetInitialShowDelay(prism, 300);

            Color color = Color.FromRgb(217, 241, 255);

            if (displayStartElement)
            {
                FillStartTimeElementColor(prism);
            }
            else
            {
                FillColor(prism, color);
            }

            prism.Tag = node;

            Grid.SetColumn(prism, column);
            Grid.SetRow(prism, row);

            return prism;
        }

        /// <summary>
        /// Filling Node Colors
        /// </summary>
        public static void FillColor(Shape element, Color color)
        {
            element.StrokeThickness = 1;
            // The relative points (0.5, 0) to (0.5, 1) run the gradient top to bottom. White at
            // offset 0 blends into the given color, which reaches full strength at 0.659 and stays
            // solid down to the bottom edge.
            var startPoint = new Point(0.5, 0);
            var endPoint = new Point(0.5, 1);

            var gradientStop = new GradientStop(Colors.White, 0);
            var gradientStop1 = new GradientStop(color, 0.659);
            var linearGradientBrush = new LinearGradientBrush(new GradientStopCollection { gradientStop, gradientStop1 }, startPoint, endPoint);

            element.Fill = linearGradientBrush;
        }

        /// <summary>
        /// Fills the shape with a repeating hatch. Each 7-by-15 tile holds one black line from its
        /// top-left to its bottom-right corner, so neighboring tiles form parallel diagonal
        /// stripes.
        /// </summary>
        public static void FillStartTimeElementColor(Shape element)
        {
            VisualBrush brush = new VisualBrush();
            // The width pins the visual to the tile width, so with the viewport also 7 by 15 the
            // line lands exactly corner to corner.
            StackPanel stack = new StackPanel()
            {
                Width = 7,
            };

            var line = new LineGeometry(new Point(0.0, 0.0), new Point(7.0, 15.0));
            var path = new Path { Stroke = Brushes.Black, StrokeThickness = 1, Data = line };
            stack.Children.Add(path);

            brush.Visual = stack;
            // Absolute units keep the stripe spacing the same whatever the shape size. With
            // relative units, one tile would stretch across the whole shape.
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Viewport = new Rect(0, 0, 7, 15);
            brush.TileMode = TileMode.Tile;

            element.Fill = brush;
        }
    }
}
