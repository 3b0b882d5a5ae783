using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile
{
	/// <summary>
	/// The platform providers, set once by the platform project when the app starts.
	/// </summary>
	public static class Injection
	{
		public static IIOProvider IO { get; set; }
		public static IEncryptionProvider Encryption { get; set; }
		public static IUtilitiesProvider Utilities { get; set; }
		public static IDimensionHelper Dimension { get; set; }
		public static IHttpProvider Http { get; set; }
		public static IImageProvider ImageProvider { get; set; }
		public static IDialogProvider DialogProvider { get; set; }
	}
}
