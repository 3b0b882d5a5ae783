/*
 * Supplies fixed layout sizes as static properties that call the injected dimension service on
 * every read, so nothing is cached and each value follows whatever the service returns at that
 * moment. The pixel properties convert a fixed dpi amount through GetPixelsFromDpi, the
 * DimensionsInDpi ones go through GetDimensionInDpi, and the label variants scale GetLabelSize.
 * The Thickness properties combine these values into paddings, and each read builds a new
 * Thickness.
 */
namespace IXBENO.Mobile.Helpers
{    
    public static class Dimensions
    {
        public static double LabelSize { get { return Injection.Dimension.GetLabelSize(); } }

        public static double GetPixelsFrom1Dpi
        {
            get { return  Injection.Dimension.GetPixelsFromDpi(1); }
        }
        public static double GetPixelsFrom3Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(3); }
        }
        public static double GetPixelsFrom5Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(5); }
        }
        /// <summary>
        /// Unlike its neighbours this property is typed int, so DefaultPadding and any other caller
        /// get the service result as an integer.
        /// </summary>
        public static int GetPixelsFrom10Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(10); }
        }
        public static double GetPixelsFrom15Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(15); }
        }
        public static double GetPixelsFrom20Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(20); }
        }
        public static double GetPixelsFrom30Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(30); }
        }
        public static double GetPixelsFrom50Dpi
        {
            get { return Injection.Dimension.GetPixelsFromDpi(50); }
        }

        /// <summary>
        /// GetDimensionInDpi truncates toward zero, so a fractional result such as 29.7 becomes 29.
        /// </summary>
        public static int GetDimensionsInDpi30
        {
            get { return Injection.Dimension.GetDimensionInDpi(30);}
        }
        public static int GetDimensionsInDpi60
        {
            get { return Injection.Dimension.GetDimensionInDpi(60);}
        }
        /// <summary>
        /// Negated one-dpi pixel size: if one dpi maps to 2 pixels, this gives -2.
        /// </summary>
        public static double NegFrameThickness { get { return -GetPixelsFrom1Dpi; } }
        /// <summary>
        /// With a label size of 16 this gives 12.8; the two properties below give 32 and 18.
        /// </summary>
        public static double LabelSize80Percent { get { return Injection.Dimension.GetLabelSize()*0.8; } }
        public static double LabelSizeTimes2 { get { return Injection.Dimension.GetLabelSize()*2; } }
        public static double LabelSizePlus2 { get { return Injection.Dimension.GetLabelSize()+2; } }
        /// <summary>
        /// Same value as GetPixelsFrom30Dpi, read through the same service call on each access.
        /// </summary>
        public static double ButtonImageSize { get { return Dimensions.GetPixelsFrom30Dpi; } }

        /// <summary>
        /// Thickness takes left, top, right and bottom, so all four sides here are equal.
        /// </summary>
        public static Xamarin.Forms.Thickness DefaultPadding { get { return new Xamarin.Forms.Thickness(GetPixelsFrom10Dpi,
                                                                                        GetPixelsFrom10Dpi,
                                                                                        GetPixelsFrom10Dpi,
                                                                                        GetPixelsFrom10Dpi) ;} }
        public static Xamarin.Forms.Thickness DefaultPadding20 { get { return new Xamarin.Forms.Thickness(GetPixelsFrom20Dpi,
                                                                                        GetPixelsFrom20Dpi,
                                                                                        GetPixelsFrom20Dpi,
                                                                                        GetPixelsFrom20Dpi); } }
        /// <summary>
        /// Uses the GetDimensionInDpi values rather than the pixel conversions used by the other
        /// paddings: 30 on left and right, 60 on top, and nothing at the bottom.
        /// </summary>
        public static Xamarin.Forms.Thickness VehicleDetailsMainPadding { get { return new Xamarin.Forms.Thickness(GetDimensionsInDpi30, GetDimensionsInDpi60, GetDimensionsInDpi30, 0); } }
        /// <summary>
        /// Padding at the bottom only.
        /// </summary>
        public static Xamarin.Forms.Thickness VehicleDetailsStackLayoutPadding { get { return new Xamarin.Forms.Thickness(0,0,0, GetPixelsFrom30Dpi); } }
        /// <summary>
        /// Top and bottom padding, with no horizontal padding.
        /// </summary>
        public static Xamarin.Forms.Thickness VehicleDetailsSectionPadding { get { return new Xamarin.Forms.Thickness(0, GetPixelsFrom30Dpi, 0, GetPixelsFrom30Dpi); } }
        /// <summary>
        /// Asymmetric padding: 3 dpi on the left, 5 on top, 5 on the right and 3 at the bottom.
        /// </summary>
        public static Xamarin.Forms.Thickness MileageInnerPadding { get { return new Xamarin.Forms.Thickness(GetPixelsFrom3Dpi,
                                                                                        GetPixelsFrom5Dpi,
                                                                                        GetPixelsFrom5Dpi,
                                                                                        GetPixelsFrom3Dpi);} }
    }
}
