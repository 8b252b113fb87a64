using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PriraLix.MobileErp;
#if iOS
using PriraLix.MobileErp.iOSViews;
#endif

namespace PriraLix.MobileErp
{
    public class DesignPage : Page
    {
        public DesignPage()
            : base()
        {
        }
        public DesignPage(string name, bool validForReadonlyRecord = false)
            : base(name, validForReadonlyRecord, null)
        {
        }

        public DesignPage(string name, Models.CommandType cmdType, IEnumerable<CommandItem> constraints, Record reference, Models.PageType pageType = Models.PageType.New, bool isValidForReadonlyRecord = false)
            : base(name, cmdType, constraints, reference, pageType, isValidForReadonlyRecord, null)
        {
            this.HasReturnTask = true;
        }


        public override Type GetViewModelType()
        {
            return typeof(DesignPageViewModel);
        }


    }
}
