/*
 * Lists two scaling modes, CenterCrop and FitCenter, valued 0 and 1.
 */
namespace IXBENO.Mobile.CustomControls
{
	public enum ScaleType
	{
		CenterCrop,
		FitCenter
	}
}
