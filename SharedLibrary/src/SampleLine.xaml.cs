namespace SharedLibrary
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A simple line element
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class SampleLine : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the SampleLine class.
        /// </summary>
        public SampleLine()
        {
            // Builds the element tree declared in the markup, so the named Viewbox, Canvas and
            // Line parts exist before any property below is read or set.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Width to display the Line.
        /// </summary>
        public double BoxWidth
        {
            get
            {
                // The canvas width is set alongside but never read back, so this reports only the
                // viewbox width.
                return this.Viewbox.Width;
            }

            // Viewbox and Canvas get the same value, so the line's own coordinates map one to one
            // onto the box width instead of being stretched.
            set
            {
                // Surrounding viewbox width.
                this.Viewbox.Width = value;

                // The canvas width.
                this.Canvas.Width = value;
            }
        }

        /// <summary>
        /// Gets or sets the Stroke of the Line.
        /// </summary>
        public Brush Stroke
        {
            get
            {
                return this.Line.Stroke;
            }

            set
            {
                // Passes straight through to the inner Line with no copy kept here, so getter and
                // setter always agree with the shape.
                this.Line.Stroke = value;
            }
        }

        /// <summary>
        /// Gets or sets the StrokeThickness of the Line.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return this.Line.StrokeThickness;
            }

            set
            {
                this.Line.StrokeThickness = value;
            }
        }

        /// <summary>
        /// Gets or sets the StrokeDashArray of the Line.
        /// </summary>
        public DoubleCollection DashArray
        {
            get
            {
                return this.Line.StrokeDashArray;
            }

            set
            {
                // The collection is handed to the Line as is, and dash lengths are in multiples of
                // the stroke thickness.
                this.Line.StrokeDashArray = value;
            }
        }
    }
}
