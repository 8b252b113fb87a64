/*
 * Describes a page that opens an image editor for a given source, in edit mode with OK and Cancel
 * buttons, and lets callers await its result. Present navigates to ImageEditorViewModel and then
 * waits on a completion source created just before navigating.
 */
using System;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class ImageEditorPage : Page
    {
        public string Source
        {
            get;
            private set;
        }

        public ImageEditorPage(string source, string title)
        {
            HasReturnTask = true;
            Title = title;
            AutoSync = false;
            Table = BaseTable.GetTable(TableName);
            PageType = PageType.NsImageEditor;
            Source = source;
            ButtonMode = OkCancelMode.OkCancel;
        }

        public override bool StartInEditMode => true;

        public async override Task<object> Present()
        {
            // Created before navigating so it is in place while the page is shown. Present then
            // returns whatever result completes it.
            if (HasReturnTask)
                returnTaskSource = new TaskCompletionSource<object>();
            await App.INSTANCE.NavigateToType(GetViewModelType(), this);
            return HasReturnTask ? await returnTaskSource.Task : null;
        }

        public override Type GetViewModelType() => typeof(ImageEditorViewModel);
    }
}
