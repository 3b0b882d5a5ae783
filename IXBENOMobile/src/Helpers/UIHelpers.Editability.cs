using System.Linq;
using Xamarin.Forms;

namespace IXBENO.Mobile.Helpers
{
    public static partial class UIHelpers
    {
        /// <summary>
        /// Sets IsEnabled on every descendant but the excluded ones (compared by Id), whose own
        /// children are still walked.
        /// </summary>
        private static void recurseAllChildren(VisualElement element, bool isEditable, VisualElement[] excludeTheseElements)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                if (!excludeTheseElements.Any(e => e.Id == child.Id))
                    child.IsEnabled = isEditable;

                recurseAllChildren(child, isEditable, excludeTheseElements);
            }
        }
    }
}
