/*
 * A Menu subclass whose only change is pairing with TilesMenuViewModel. Both constructors pass
 * straight through to the base.
 */
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections.Concurrent;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class TilesMenu : Menu
    {
        public TilesMenu() : base()
        {
        }

        public TilesMenu(string name, Record r, ConcurrentDictionary<string, TableField> localvars = null) : base(name, r, localvars)
        {
        }

        public override Type GetViewModelType()
        {
            return typeof(TilesMenuViewModel);
        }
    }
}
