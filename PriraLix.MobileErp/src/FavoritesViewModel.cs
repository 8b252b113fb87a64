/*
 * Shows the saved favorite commands for organizing: items come from App.Favorites, a tap opens a
 * rename prompt, and a new order is written to the database and back to App.Favorites.
 */
namespace PriraLix.MobileErp
{
	using System.Linq;
	using System.Threading.Tasks;
	using PriraLix.MobileErp.Models;
	using Xamarin.Forms;

	public class FavoritesViewModel : CommandListViewModel
	{
		public override void Init(object args)
		{
			base.Init(args);

			var favorites = App.Favorites;
			if (favorites != null)
				Items = new System.Collections.ObjectModel.ObservableCollection<CommandLink>(favorites);
			Title = Translate.getTranslation("organize_favorites");
			
		}

		protected override void reorderItems()
		{
			base.reorderItems();

			// Every item must be a FavoriteCommand, because Cast throws on any other type.
			var cmds = Items.Cast<FavoriteCommand>();
			Database.ReorderFavorite(cmds);
			App.Favorites = cmds;
		}

		protected override void updateTitle(CommandLink cmd, string newTitle)
		{
			// Finds the listed item with the same connection and command names as cmd, so the
			// rename applies to that instance.
			var _cmd = Items.Where(c => (c is FavoriteCommand) && ((c as FavoriteCommand).ConnectionName.Equals((cmd as FavoriteCommand)?.ConnectionName)) && ((c as FavoriteCommand).CommandName.Equals((cmd as FavoriteCommand)?.CommandName))).FirstOrDefault() as FavoriteCommand;
			_cmd?.ChangeName(newTitle);
		}

		internal override async Task TapCommand(CommandLink cmd)
		{
			await ChangeTitle(cmd);
		}
	}
}
