/*
 * Image type with no behavior beyond the base Image.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class DesignUpperImage : Image
	{
		public DesignUpperImage() : base()
		{

		}
	}
}
