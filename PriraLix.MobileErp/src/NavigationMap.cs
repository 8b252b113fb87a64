/*
 * A street map that shows the user's location, can scroll and zoom, and fills its layout. It holds
 * a route list (empty at construction) and a destination pin that callers fill in.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace PriraLix.MobileErp
{
    public class NavigationMap : Map
    {
        public List<Xamarin.Forms.Maps.Position> RouteCoordinates { get; set; }
		public Pin Destination { get; set; }

		public NavigationMap()
		{
			this.IsShowingUser = true;
			this.HasScrollEnabled = true;
			this.HasZoomEnabled = true;
			this.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
			this.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
			this.MapType = MapType.Street;
			this.RouteCoordinates = new List<Position>();
		}
    }
}
