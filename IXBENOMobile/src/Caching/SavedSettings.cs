/*
 * Plain holder for one saved flag, RememberMe, with no logic.
 */
namespace IXBENO.Mobile.Caching
{
    public class SavedSettings
    {
        public bool RememberMe { get; set; }
    }
}
