/*
 * Draws a half-transparent copy of the given watermark content over a control, as the adorner's
 * single visual child, offset to line up with the control's content area. The adorner lets mouse
 * input pass through, and it shows or hides along with the control it adorns.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;

namespace melsaTor
{
    // from https://docs.microsoft.com/en-us/archive/blogs/vinsibal/watermark-in-wpf

    class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;
        public WatermarkAdorner(UIElement adornedElement, object watermark) : base(adornedElement)
        {
            // Mouse hits pass through to the control underneath.
            this.IsHitTestVisible = false;

            this.contentPresenter = new ContentPresenter();
            this.contentPresenter.Content = watermark;
            this.contentPresenter.Opacity = 0.5;
            // Margin plus padding places the watermark where the control's own content starts;
            // with a left Margin of 2 and a left Padding of 3, the watermark starts 5 units in.
            this.contentPresenter.Margin = new Thickness(
                Control.Margin.Left + Control.Padding.Left,
                Control.Margin.Top + Control.Padding.Top,
                0, 0);

            // List-style controls get a centered watermark, while a ComboBox keeps the top-left
            // placement that text boxes get.
            if (this.Control is ItemsControl && !(this.Control is ComboBox))
            {
                this.contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                this.contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Hides the adorner whenever the adorned element is not visible;
            // BooleanToVisibilityConverter maps false to Collapsed.
            Binding binding = new Binding("IsVisible");
            binding.Source = adornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, binding);
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        private Control Control
        {
            get
            {
                // The cast fails for an adorned element that is not a Control, and the constructor
                // already relies on it.
                return (Control)this.AdornedElement;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measures and sizes the adorner to the control's current rendered size, ignoring the
            // given constraint.
            this.contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
