using Xamarin.Forms;
using XLabs;

namespace IXBENO.Mobile.CustomControls
{
    /// <summary>
    /// An image that carries a two-way bindable Checked flag and raises CheckedChanged when the
    /// flag changes.
    /// </summary>
    public class CustomCheckBox : Image
    {
        private static readonly BindableProperty CheckedProperty =
            BindableProperty.Create<CustomCheckBox, bool>(
                p => p.Checked,
                default(bool),
                BindingMode.TwoWay,
                null,
                OnCheckedPropertyChanged);

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set
            {
                // An unchanged value changes nothing. A changed one raises CheckedChanged through
                // the property-changed callback.
                if (Checked == value) return;

                SetValue(CheckedProperty, value);
            }
        }

        public event System.EventHandler<XLabs.EventArgs<bool>> CheckedChanged;

        /// <summary>
        /// Raises CheckedChanged for every change of the value, from the Checked setter or from a
        /// binding.
        /// </summary>
        private static void OnCheckedPropertyChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            ((CustomCheckBox)bindable).CheckedChanged?.Invoke(bindable, new XLabs.EventArgs<bool>(newvalue));
        }
    }
}
