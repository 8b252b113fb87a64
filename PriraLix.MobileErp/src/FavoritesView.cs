/*
 * A CommandLinkView that keeps the default CommandLinkCell rows and adds nothing.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class FavoritesView : CommandLinkView 
	{
		#region Constructor
		public FavoritesView()
		{
		}
		#endregion
	}
}
