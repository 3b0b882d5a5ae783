using System;
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    /// <summary>
    /// Lays its children out one after another in the Orientation direction and starts a new line
    /// when the next child would pass the available length: with Horizontal, children go left to
    /// right and wrap to a new row below; with Vertical, top to bottom and wrap to a new column.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation),
            typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Vertical, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing),
            typeof(double), typeof(WrapLayout), 6d, propertyChanged: OnLayoutPropertyChanged);

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// The gap between neighbouring children and between lines.
        /// </summary>
        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Arrange(widthConstraint, heightConstraint, null));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, height, (child, region) =>
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + region.X, y + region.Y, region.Width, region.Height)));
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrapLayout)bindable).InvalidateLayout();
        }

        /// <summary>
        /// Walks the visible children in order, hands each its region to place (when given) and
        /// returns the size they take together. "Along" is the Orientation direction, "across" the
        /// other one; each line is as thick as its thickest child. A child longer than a whole line
        /// gets a line of its own.
        /// </summary>
        private Size Arrange(double widthConstraint, double heightConstraint, Action<View, Rectangle> place)
        {
            var horizontal = Orientation == StackOrientation.Horizontal;
            var lineLength = horizontal ? widthConstraint : heightConstraint;
            double along = 0, across = 0, lineThickness = 0, usedLength = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                var childLength = horizontal ? request.Width : request.Height;
                var childThickness = horizontal ? request.Height : request.Width;
                if (along > 0 && along + childLength > lineLength)
                {
                    across += lineThickness + Spacing;
                    along = 0;
                    lineThickness = 0;
                }

                place?.Invoke(child, horizontal
                    ? new Rectangle(along, across, childLength, childThickness)
                    : new Rectangle(across, along, childThickness, childLength));
                along += childLength;
                usedLength = Math.Max(usedLength, along);
                along += Spacing;
                lineThickness = Math.Max(lineThickness, childThickness);
            }

            var usedThickness = across + lineThickness;
            return horizontal ? new Size(usedLength, usedThickness) : new Size(usedThickness, usedLength);
        }
    }
}
