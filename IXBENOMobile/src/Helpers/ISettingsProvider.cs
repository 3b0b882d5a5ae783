/*
 * Holds an offline flag and the stored login response text.
 */
namespace IXBENO.Mobile.Helpers
{
	public interface ISettingsProvider
	{
		bool IsOffline { get; set; }
		string LoginResponse { get; set; }
	}
}
