/*
 * A ScrollView subclass that adds no members or behaviour.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class PageToolbarScrollView : ScrollView
	{
		public PageToolbarScrollView()
		{

		}
	}
}
