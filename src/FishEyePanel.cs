using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TouchBar
{
    /// <summary>
    /// The dock's row: at rest every child gets an equal share of the width, aligned to the
    /// bottom. Under the pointer the child is drawn largest, its neighbours less and the others
    /// smaller, while the row still fills the panel's width.
    /// </summary>
    public class FishEyePanel : Panel
    {
        /// <summary>
        /// The pointer's X over the panel, or -1 when it is outside.
        /// </summary>
        private double pointerX = -1;

        public FishEyePanel()
        {
            this.Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                size.Width += child.DesiredSize.Width;
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int count = InternalChildren.Count;
            if (count == 0)
            {
                return finalSize;
            }

            // The child under the pointer is found from the resting slots, so the row does not
            // shift under a still pointer.
            double slot = finalSize.Width / count;
            int under = pointerX < 0 ? -1 : Math.Min((int)(pointerX / slot), count - 1);
            double[] weights = new double[count];
            double sum = 0;
            for (int i = 0; i < count; i++)
            {
                int distance = Math.Abs(i - under);
                weights[i] = under < 0 || distance > 1 ? 1 : (distance == 0 ? 2 : 1.5);
                sum += weights[i];
            }

            double x = 0;
            for (int i = 0; i < count; i++)
            {
                UIElement child = InternalChildren[i];
                double width = finalSize.Width * weights[i] / sum;
                double height = child.DesiredSize.Height;
                // Drawn at the share's scale, but never taller than the panel.
                double scale = Math.Min(width / slot, finalSize.Height / height);
                child.Arrange(new Rect(x, finalSize.Height - height, width, height));
                child.RenderTransform = new ScaleTransform(scale, scale, width / 2, height);
                x += width;
            }
            return finalSize;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            pointerX = e.GetPosition(this).X;
            InvalidateArrange();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            pointerX = -1;
            InvalidateArrange();
        }
    }
}
