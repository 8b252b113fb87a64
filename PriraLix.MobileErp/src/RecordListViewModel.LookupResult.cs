using System.Linq;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
	public partial class RecordListViewModel
	{
		/// <summary>
		/// A tap on a lookup list's row runs the list's next command for that row; its result is
		/// the value chosen there. Without a next command the row's return value is the result. A
		/// list shown for a field's lookup hands the result back to the field and closes.
		/// </summary>
		private async Task<object> runLookupCommand(ListRecord r)
		{
			var cmd = RecList?.NextCmd;
			var res = cmd == null ? returnValueText(r) : await cmd.Execute(r);
			if (RecList?.HasReturnTask == true && !RecList.IsTaskCompleted)
				await RecList.ReturnResult(res);
			return res;
		}

		private bool hasNoResults(object res) => string.IsNullOrEmpty(res?.ToString());

		/// <summary>
		/// Tells the user that the lookup gave nothing to choose.
		/// </summary>
		private void checkNoResultAndExecuteCommand(object res)
		{
			App.INSTANCE.ShowError(Translate.getTranslation("no_values_to_choose_label"));
		}

		/// <summary>
		/// The chosen value becomes the search text; with none, the tapped row's return value.
		/// </summary>
		private void setSearchText(object res, ListRecord r)
		{
			SearchText = hasNoResults(res) ? returnValueText(r) : res.ToString();
		}

		static string returnValueText(ListRecord r) => r?.ListFields?.FirstOrDefault(f => f != null && f.IsReturnValue)?.DisplayText ?? string.Empty;

		/// <summary>
		/// Rows that can be drawn on the route: a valid position, and selected when multiple
		/// selection is on.
		/// </summary>
		private bool canDrawOnRoute(ListRecord r) => r != null && r.GeoPositionIsValid() && (!MultipleSelection || r.MultiSelected);
	}
}
