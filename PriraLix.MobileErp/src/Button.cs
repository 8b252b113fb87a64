using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace PriraLix.MobileErp
{
    //  Button Extended to be the begining for scalibul design
    public class Button : Xamarin.Forms.Button
    {
        /// <summary>
        /// Plain subclass of the Xamarin.Forms button, kept as an app-level type that existing code
        /// and styles can target.
        /// </summary>
        public Button() : base()
        {
        }
    }
}
