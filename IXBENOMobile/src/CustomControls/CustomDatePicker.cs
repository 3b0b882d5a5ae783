/*
 * Adds font size, placeholder text and string colors to DatePicker as plain properties that raise
 * no change notification and cannot be bound.
 */
using Xamarin.Forms;

namespace IXBENO.Mobile.CustomControls
{
    public class CustomDatePicker : DatePicker
    {
        public double FontSize { get; set; }
        public string PlaceHolder { get; set; }
        public string PlaceHolderColor { get; set; }
        public string TextColor { get; set; }
    }
}
