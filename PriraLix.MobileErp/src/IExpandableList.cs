/*
 * Lets a list take a new row height given as a double.
 */
namespace PriraLix.MobileErp
{
	public interface IExpandableList
	{
        void ChangeListRowHeight(double height);
    }
}
