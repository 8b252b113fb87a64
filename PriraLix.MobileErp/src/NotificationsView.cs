/*
 * A MenuView subtype with no members of its own.
 */
using CarouselView.FormsPlugin.Abstractions;
using PriraLix.MobileErp.Models;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriraLix.MobileErp
{
    public class NotificationsView: MenuView
    {
    }
}
