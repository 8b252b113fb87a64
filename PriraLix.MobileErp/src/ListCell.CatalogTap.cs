using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public partial class ListCell
	{
		/// <summary>
		/// A tap on a catalog row goes to its first editable catalog field: a lookup or date field
		/// opens its chooser, any other gets the keyboard. False when this is not a catalog row or
		/// it has no such field, so the tap is handled as usual.
		/// </summary>
		private Task<bool> executeCatalogTap()
		{
			var cell = isCatalog ? (View as Layout<View>)?.Children.OfType<PageCellView>()
				.FirstOrDefault(c => c.IsVisible && c.BindingContext is PageField pf && pf.IsEditable) : null;
			if (cell == null)
				return Task.FromResult(false);
			var field = (PageField)cell.BindingContext;
			if (!string.IsNullOrEmpty(field.LookupCmd) || field.Type.IsDate())
				(parentList?.BindingContext as CatalogListViewModel)?.ItemTappedCmd?.Execute(field);
			else
				cell.EntryFocus();
			return Task.FromResult(true);
		}

		/// <summary>
		/// In design mode an open swipe is mirrored again after the row is redrawn, since its
		/// items may have changed.
		/// </summary>
		private async Task designUpdateSwipeItems()
		{
			if (DesignModeEnabled)
				await designAddMenuLayout();
		}
	}
}
