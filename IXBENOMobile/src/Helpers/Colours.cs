/*
 * Holds the app's fixed palette and picks a colour for a Xamarin.Forms control by comparing its
 * exact Type, so a subclass of Button or Label gets the fallback colour, not its base type's. The
 * derived properties call these pickers on each read, so they follow any later assignment to the
 * public static fields such as BlueColor.
 */
namespace IXBENO.Mobile.Helpers
{
	using System;
	using Xamarin.Forms;

	public static class Colours
	{
		public static Color GreenColor = Color.FromHex("#6dbb07");
		public static Color TitleHintColor = Color.FromHex("#666666");
		public static Color BlueColor = Color.FromHex("#1c4780");
		public static Color LightBlueColor = Color.FromHex("#d4e3f6");
		public static Color GrayColor = Color.FromHex("#a8a8a8");
		public static Color GrayTextColor = Color.FromHex("#595959");
		public static Color LightGrayColor = Color.FromHex("#CCCCCC");
		public static Color LogInElementColor = Color.FromHex("#94c94d");
		public static Color HeaderColor = Color.FromHex("#babcbf");
		/// <summary>
		/// The eight-digit form puts an alpha byte before the colour digits, which Color.FromHex
		/// reads as transparency.
		/// </summary>
		public static Color PopupBackgroundColor = Color.FromHex("#D9000000");

		public static Color Colour(Type t)
		{
			if (t == typeof(Label))
				return Color.Black;

			if (t == typeof(Button))
				return Color.White;

			if (t == typeof(Frame))
				return Color.FromHex("#0071bc");

			//everything else
			return Color.Black;
		}


		public static Color BaseColor(Type t)
		{
			if (t == typeof(Button))
				return BlueColor;

			//everything else
			return Color.Black;
		}

		public static Color EnabledColor(Type t)
		{
			if (t == typeof(Button))
				return GrayColor;

			//everything else
			return Color.Black;

		}


		public static Color BackgroundColourContentPage => BackgroundColour(typeof(ContentPage));
		public static Color ButtonBaseColour => BaseColor(typeof(Button));
		public static Color ButtonColour => Colour(typeof(Button));
		public static Color FalseSelectedButtonBackgroundColour => Color.FromHex("#91969e");

		public static Color TrueSelectedButtonBackgroundColour => BackgroundColour(typeof(Button));

		/// <summary>
		/// Checks run in order; NavigationPageWithoutIcon shares the button blue, and any unlisted
		/// type, including subclasses of listed ones, gets white.
		/// </summary>
		public static Color BackgroundColour(Type t)
		{
			if (t == typeof(Label) || t == typeof(Entry) || t == typeof(Image))
				return Color.FromHex("#ebf3fc");

			if (t == typeof(Button) || t == typeof(Pages.NavigationPageWithoutIcon))
				return BlueColor;

			if (t == typeof(ListView) || t == typeof(Frame))
				return Color.FromHex("#ebebec");

			if (t == typeof(ContentPage) || t == typeof(StackLayout))
				return Color.FromHex("#f7f7f7");

			//everything else
			return Color.White;
		}

		public static Color SelectedBackgroundColour(Type t, bool selected)
		{
			if (t == typeof(Button))
			{
				if (selected == false)
					return Color.FromHex("#91969e");
				else
					return BackgroundColour(t);
			}

			return Color.White;
		}

		/// <summary>
		/// Unselected buttons reuse the grey from SelectedBackgroundColour; a selected button is
		/// GreenColor when good is true and the #e6412b colour otherwise; any other type gets
		/// white.
		/// </summary>
		public static Color HighlightedBackgroundColour(Type t, bool selected, bool good = false)
		{
			if (t == typeof(Button))
			{
				if (selected == false)
					return SelectedBackgroundColour(typeof(Button), false);
				else if (good == false)
					return Color.FromHex("#e6412b");
				else
					return GreenColor;
			}

			return Color.White;
		}
	}
}
