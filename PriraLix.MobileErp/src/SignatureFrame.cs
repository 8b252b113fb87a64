/*
 * A Frame subclass with no behavior beyond Frame's own.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class SignatureFrame : Frame
	{
		public SignatureFrame()
		{
		}
	}
}
