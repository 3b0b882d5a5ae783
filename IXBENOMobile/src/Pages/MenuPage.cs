/*
 * Hosts the app's master-detail shell: MasterPage supplies the menu, and each tap builds a new
 * detail page wrapped in a NavigationPageWithoutIcon. The title field holds the current page
 * title, suffixed with the environment outside production, and InitDetailPage reads it, so it must
 * be set before each call. The appraisal list is the first detail page.
 */
using System;
using IXBENO.Mobile.Helpers;
using Xamarin.Forms;

namespace IXBENO.Mobile.Pages
{
	public class MenuPage : MasterDetailPage
	{
	    private string title;

		public MenuPage()
		{
			var masterPage = new MasterPage();
            masterPage.ListView.ItemTapped += ListViewOnItemTapped;

		    title = CheckEnvironment("View Appraisals");

            Master = masterPage;
		    var detailPage = new AppraisalList { Title = title };
            InitDetailPage(detailPage);		    
		}

		/// <summary>
		/// Outside production the result is the title followed by " ** ENV: ", the environment name
		/// and "**"; in production it is returned unchanged.
		/// </summary>
		private string CheckEnvironment(string pageTitle)
		{
            // If environment is not production
            if (MobileService.Environment != IXBENOEnvironment.Production)
            {
                // Append those environment to the title
                pageTitle = pageTitle + " ** ENV: " + MobileService.Environment + "**";
            }

            return pageTitle;
		}

	    private void InitDetailPage(Page detailPage)
	    {
            var navigationPage = new NavigationPageWithoutIcon(detailPage)
            {
                BarBackgroundColor = UIHelpers.BackgroundColour(typeof(NavigationPageWithoutIcon)),
                BarTextColor = Color.White,
                Title = title
            };
            
	        Detail = navigationPage;
	    }

		private void ListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			// Closes the menu drawer before switching the detail page.
			IsPresented = false;

			var item = (itemTappedEventArgs.Item as MenuItem);
			if (item != null && item.TargetType != null)
			{
				var type = item.TargetType;

				// Unknown target types keep the previous title, which already carries the
				// environment suffix.
				if (type == typeof(AppraisalList))
				    title = CheckEnvironment("View Appraisals");
				else if (type == typeof(InventoryList))
				    title = CheckEnvironment("View Inventory");

			    Detail.Title = title;

				// The target type must derive from Page and have a parameterless constructor, or
				// this throws; nothing here catches it.
				var detailPage = (Page)Activator.CreateInstance(item.TargetType);
                detailPage.Title = title;
                InitDetailPage(detailPage);
			}
		}
	}
}
