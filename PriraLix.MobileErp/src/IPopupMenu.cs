/*
 * Controls a popup's loading indicator and title, its visibility and relayout.
 */
namespace PriraLix.MobileErp
{
	public interface IPopupMenu
	{
		void ShowLoading(string title);
		void HideLoading();
        void SetLoadingTitle(string title);
        bool Visible { get; }
        void Relayout();
    }
}
