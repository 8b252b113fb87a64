/*
 * Page view model that turns off automatic sync on save. After base initialisation it switches the
 * lookup command of every item whose column name contains "Style" to the font style command.
 */
using System.Linq;

namespace PriraLix.MobileErp
{
    public class DesignPageViewModel : PageViewModel
    {
        public const string FontStyleCommand = "fontStyle";
        public const string StyleColumnName = "Style";
        
        public override void Init(object args)
        {
            base.Init(args);
            AutoSyncOnSave = false;
            
            updateItemsCommand();
        }

        private void updateItemsCommand()
        {
            if (Items == null) return;
            // Null items and null column names fail the comparison with true and are skipped.
            foreach (var field in Items.Where(i => i?.ColumnName?.Contains(StyleColumnName) == true))
            {
                field.ChangeLookupCmd(FontStyleCommand);
            }
        }
    }
}
