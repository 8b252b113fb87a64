/*
 * Navigation to an address or to coordinates. It builds menu items for either form, reports map
 * availability with an error through an out parameter, and lists navigation apps as string pairs.
 * It can also open navigation or export a URL to maps.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace PriraLix.MobileErp
{
    public interface INavigationManager
    {
        IEnumerable<ICommandMenuItem> GetNavigationCommandItems(string location);
        IEnumerable<ICommandMenuItem> GetNavigationCommandItems(Position pos);
        bool IsMapAvaliable(out string error);
        IEnumerable<Tuple<string, string>> GetNavaigtionAppsNames();

        void OpenNavigation(string address);
        void OpenNavigation(double lat, double lon);
        void ExportToMaps(string url);
    }
}
