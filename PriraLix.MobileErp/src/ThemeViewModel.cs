/*
 * Builds a menu with one item per theme, titled by its translation; choosing an item switches to
 * that theme, and the current theme shows a check icon. Names and translations are paired by
 * position.
 */
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class ThemeViewModel : MenuViewModel
	{
		public override void Init(object args = null)
		{
			Title = Translate.getTranslation("theme_menu_title");
			Items = new System.Collections.Generic.List<Command>();

			var themeNames = Theme.ThemeNames;
			var themeTranslations = Theme.ThemeNamesTranslations;
			string currentTheme = Theme.CurrentThemeName;

			HasFavoriteMenu = false;

			for (int i = 0; i < themeNames.Count(); i++)
			{
				// The copy gives each lambda its own theme name instead of capturing the loop
				// index.
				string name = themeNames.ElementAt(i); // For closure...
				Items.Add(new Command()
				{
					Name = themeNames.ElementAt(i),
					MenuItemTitle = themeTranslations.ElementAt(i),
					MenuItemCommand = new Xamarin.Forms.Command(async () => await Theme.ChangeTheme(name, true)),
					MenuItemIcon = !string.IsNullOrEmpty(currentTheme) && currentTheme.Equals(name) ? Menu.GetOkCancelIconForState(true) : string.Empty
				});
			}
		}

		/// <summary>
		/// Left empty so this menu gets no toolbar items.
		/// </summary>
		protected override void InitToolbarItems()
		{
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
