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
                // The early return for an unchanged value matters. Without it, the
                // property-changed callback setting Checked again would recurse.
                if (Checked == value) return;

                SetValue(CheckedProperty, value);
                this.CheckedChanged?.Invoke(this, new XLabs.EventArgs<bool>(value));
            }
        }

        public event System.EventHandler<XLabs.EventArgs<bool>> CheckedChanged;

        /// <summary>
        /// Routes binding-driven changes through the Checked setter so CheckedChanged also fires
        /// for them.
        /// </summary>
        private static void OnCheckedPropertyChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            ((CustomCheckBox)bindable).Checked = newvalue;
        }
    }
}
