/*
 * Builds the menu pane of a master-detail layout: a header holding a user icon, the cached user
 * name and a Switch User button, above a list of two menu entries that each pair a title with a
 * page type. The ListView is exposed so the owning page can subscribe to taps and create the
 * chosen page. Switch User pops the top modal page, then clears the cached login response and
 * turns off the saved remember-me setting. Any exception during construction is logged and
 * swallowed.
 */
using System;
using System.Collections.ObjectModel;
using IXBENO.Mobile.CustomControls;
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Views;
using Xamarin.Forms;

// ReSharper disable InconsistentNaming

namespace IXBENO.Mobile.Pages
{
	public class MasterPage : ContentPage
	{
		public ListView ListView { get; }

		public MasterPage()
		{
			try
			{
				Icon = "hamburger";

				Title = "Menu";
				BackgroundColor = Colours.BackgroundColour(typeof(MasterPage));

				var navigationIcon = new Image
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Source = "user_icon.png"
				};

				// Shows the cached user name, or empty text when no login response is cached.
				var navigationLabel = UIHelpers.Label(
					DiskCache.LoginResponseCache.Content != null
						? DiskCache.LoginResponseCache.Content.UserName
						: string.Empty,
					LayoutOptions.Center,
					LayoutOptions.Center);
				navigationLabel.FontSize = Injection.Dimension.GetLabelSize();
				navigationLabel.HorizontalTextAlignment = TextAlignment.Center;
				navigationLabel.VerticalTextAlignment = TextAlignment.Center;

				var switchUserButton = UIHelpers.Button("Switch User", false, false);
				switchUserButton.Clicked += (sender, args) =>
				{
					foreach (var page in this.Navigation.NavigationStack)
					{
					}

					foreach (var page in this.Navigation.ModalStack)
					{
					}

					// The pop is not awaited, so the cache updates below run straight away rather
					// than after the pop completes.
					this.Navigation.PopModalAsync(true);

					DiskCache.LoginResponseCache.Content = null;
					DiskCache.LoginResponseCache.Save(null);

					DiskCache.SavedSettings.Content.RememberMe = false;
					DiskCache.SavedSettings.Save(null);
				};

				var headerStackLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Colours.BackgroundColour(typeof(StackLayout)),
					Children =
					{
						new StackLayout
						{
							VerticalOptions = LayoutOptions.CenterAndExpand,
							HorizontalOptions = LayoutOptions.Center,
							Padding = new Thickness(0, 30, 0, 30),
							Children =
							{
								navigationIcon,
								navigationLabel,
								switchUserButton
							}
						}
					}
				};

				// Each entry's TargetType is the page type MenuPage instantiates when that entry
				// is tapped.
				var menuItems = new ObservableCollection<MenuItem>();
				menuItems.Add(new MenuItem
				{
					Title = "View Appraisals",
					TargetType = typeof(AppraisalList)
				});
				menuItems.Add(new MenuItem
				{
					Title = "View Inventory",
					TargetType = typeof(InventoryList)
				});

				// The header goes in the ListView's Header, so it scrolls with the menu entries.
				ListView = new ListView
				{
					ItemsSource = menuItems,
					ItemTemplate = new DataTemplate(typeof(MenuItemCell)),
					Header = headerStackLayout,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Center,
					SeparatorVisibility = SeparatorVisibility.None,
				};

                //This is needed for Android if we want the switch user button to be clickable
                var menuLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = { ListView },
                    Spacing = 50

                };
                

                Content = menuLayout;
			}
			catch (Exception ex)
			{
				// ListView stays null if the failure happened before it was assigned.
				DiskCache.LogError(ex, "MasterPage()");
			}
		}
	}
}
