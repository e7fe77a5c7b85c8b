using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// What the target and the chart of the stability panel share: the buffer they draw, the zoom
    /// factor, and a redraw whenever either or the size changes.
    /// </summary>
    public abstract class PositionStabilityView : Canvas
    {
        protected CaptureBuffer CaptureBuffer;
        private double zoomFactor = 1;

        protected PositionStabilityView()
        {
            Background = Brushes.White;
            ClipToBounds = true;
        }

        public double ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = value;
                Redraw();
            }
        }

        public void AttachDatasource(CaptureBuffer captureBuffer)
        {
            CaptureBuffer = captureBuffer;
            Redraw();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Redraw();
        }

        protected abstract void Redraw();
    }
}
