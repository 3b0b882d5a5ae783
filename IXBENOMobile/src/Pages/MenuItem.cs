/*
 * Plain data pairing a menu title with the page type it opens.
 */
using System;

namespace IXBENO.Mobile.Pages
{
	public class MenuItem
	{
		public string Title { get; set; }

		public Type TargetType { get; set; }
	}
}
