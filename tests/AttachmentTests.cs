using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Attachments of an order: from the camera, the gallery and the file explorer, an edited
    /// picture, each sent to the server on the next sync; opening a stored attachment.
    /// </summary>
    [Collection("App")]
    public class AttachmentTests
    {
        readonly AppFixture app;

        public AttachmentTests(AppFixture app) => this.app = app;

        /// <summary>
        /// The view model shown once no page is on its way.
        /// </summary>
        Task<T> shown<T>() where T : BaseViewModel =>
            app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel as T);

        /// <summary>
        /// Taps the tile or toolbar item of the current view model.
        /// </summary>
        async Task tap(string name)
        {
            var vm = await shown<BaseViewModel>();
            await app.Run(() =>
            {
                var c = (vm as TilesMenuViewModel)?.Items.First(i => i.Name == name) ?? vm.ToolbarItems.OfType<CommandLink>().First(i => i.Name == name);
                c.MenuItemCommand.Execute(c.MenuItemCommandParameter);
            });
        }

        /// <summary>
        /// Orders tile, the order's row, then its Attachments command.
        /// </summary>
        async Task<RecordListViewModel> openAttachments(string orderNo)
        {
            await tap("Orders");
            var orders = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel is RecordListViewModel l && l.Items?.Count > 0 ? l : null);
            await app.Run(() => orders.TapCommandForRecord(orders.Items.First(r => r.FindField("OrderNo", true).DisplayText == orderNo)).Execute(null));
            await shown<PageViewModel>();
            await tap("OrderAttachments");
            return await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel is RecordListViewModel l && l.RecList.Name == "OrderAttachmentsList" ? l : null);
        }

        /// <summary>
        /// OK on the new attachment's page; returns the description it showed.
        /// </summary>
        async Task<string> confirmNewAttachment(RecordListViewModel list)
        {
            var count = await app.Run(() => list.Items.Count);
            var page = await shown<PageViewModel>();
            var desc = await app.Run(() => page.Fields.First(f => f.ColumnName == "Description").DisplayText);
            await app.Run(() => page.EditOkCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == list && list.Items.Count == count + 1);
            return desc;
        }

        /// <summary>
        /// The row's item menu, then its Edit picture item (the menu closes, the command runs).
        /// </summary>
        async Task editPicture(RecordListViewModel list, string desc)
        {
            await app.Run(() =>
            {
                var row = list.Items.First(r => r.FileDesc.DisplayText == desc);
                row.ItemMenuCmd.Execute(row);
            });
            var menu = await app.Popup<PopupMenuViewModel>();
            await app.Run(() =>
            {
                var edit = menu.ItemsMenuItemCommand.OfType<CommandLink>().First(c => c.Name == "EditAttachment");
                App.INSTANCE.RemovePopup();
                edit.MenuItemCommand.Execute(edit.MenuItemCommandParameter);
            });
        }

        /// <summary>
        /// The message popup says the text; OK closes it.
        /// </summary>
        async Task dismiss(string message)
        {
            var popup = await app.Popup<PopupDialogViewModel>();
            Assert.Equal(message, popup.Message);
            await app.Run(() => popup.OkButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
        }

        async Task sync()
        {
            await app.Home();
            var sent = await app.Run(() => Connection.ActiveConnection.SyncTimestamp);
            await tap("Sync");
            await app.WaitFor(() => !Sync.SyncInProgress && Connection.ActiveConnection.SyncTimestamp != sent, 60);
        }

        /// <summary>
        /// The server's live attachments of the order: description and the stored file's bytes
        /// (uploads are kept in its data folder, the data set's files beside the data set).
        /// </summary>
        (string desc, byte[] file)[] serverAttachments(string orderKey)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.ServerData, "state.json")));
            return doc.RootElement.GetProperty("Rows").GetProperty("OrderAttachments").EnumerateObject().Select(p => p.Value)
                .Where(r => !r.GetProperty("del").GetBoolean() && r.GetProperty("d")[1].GetString() == orderKey)
                .Select(r => (r.GetProperty("d")[3].GetString(), r.GetProperty("d")[2].GetString().TrimStart('.', '/')))
                .Select(r => (r.Item1, File.ReadAllBytes(File.Exists(Path.Combine(app.ServerData, r.Item2)) ? Path.Combine(app.ServerData, r.Item2) : Path.Combine(Path.GetDirectoryName(app.DataSetFile), r.Item2)))).ToArray();
        }

        string dataSetFile(string name) => Path.Combine(Path.GetDirectoryName(app.DataSetFile), "attachments", name);

        /// <summary>
        /// Leaves only this file (from the data set's attachments) in the device's pictures
        /// folder, which the camera sees and the gallery and file picker offer.
        /// </summary>
        byte[] picture(string name)
        {
            var pictures = Directory.CreateDirectory(Path.Combine(app.AppData, "pictures")).FullName;
            foreach (var f in Directory.GetFiles(pictures))
                File.Delete(f);
            if (name == null)
                return null;
            File.Copy(dataSetFile(name), Path.Combine(pictures, Path.GetFileName(name)));
            return File.ReadAllBytes(dataSetFile(name));
        }

        [Fact]
        public async Task CameraGalleryAndFileExplorerAttachmentsReachTheServerOnSync()
        {
            await app.LogIn();
            var list = await openAttachments("1003");
            var sent = new System.Collections.Generic.List<(string, byte[])>();
            foreach (var (command, file) in new[] { ("Camera", "items/chair.png"), ("Camera", "items/stool.png"), ("Gallery", "items/lamp.png"), ("FileExplorer", "orders/1001-quote.pdf") })
            {
                var bytes = picture(file);
                await tap(command);
                sent.Add((await confirmNewAttachment(list), bytes));
            }
            await sync();

            Assert.Equal(new[] { "Photo 1", "Photo 2", "Attachment 1", "1001-quote" }, sent.Select(s => s.Item1));
            var stored = serverAttachments("1003");
            foreach (var (desc, bytes) in sent)
                Assert.Equal(bytes, Assert.Single(stored, s => s.desc == desc).file);
        }

        [Fact]
        public async Task EditedPictureOfAStoredAttachmentIsAddedAsANewOne()
        {
            await app.LogIn();
            var list = await openAttachments("1002");
            await editPicture(list, "Sketch");
            await shown<ImageEditorViewModel>();
            // The editor's own header: turn the picture a quarter, then Save.
            await app.Run(() =>
            {
                var editor = ((Xamarin.Forms.Layout<Xamarin.Forms.View>)((ContentPage)App.INSTANCE.CurrentPage).ChildView).Children.OfType<Syncfusion.SfImageEditor.XForms.SfImageEditor>().Single();
                editor.Rotate();
                editor.Save();
            });
            var desc = await confirmNewAttachment(list);
            await sync();

            var png = Assert.Single(serverAttachments("1002"), s => s.desc == desc).file;
            var size = SixLabors.ImageSharp.Image.Identify(png);
            Assert.Equal((32, 64), (size.Width, size.Height));
        }

        [Fact]
        public async Task OpeningAnAttachmentDownloadsItFromTheServerAndOpensIt()
        {
            await app.LogIn();
            var list = await openAttachments("1001");
            var printed = app.AppOutput.Length;
            await app.Run(() =>
            {
                var quote = list.Items.First(r => r.FileDesc.DisplayText == "Quote");
                list.TapCommandForRecord(quote).Execute(quote);
            });
            var opened = await app.WaitFor(() => app.AppOutput.Substring(printed).Split('\n').FirstOrDefault(l => l.StartsWith("open file: "))?.Substring(11).Trim());
            Assert.StartsWith(app.AppData, opened);
            Assert.Equal(File.ReadAllBytes(dataSetFile("orders/1001-quote.pdf")), File.ReadAllBytes(opened));
        }

        [Fact]
        public async Task AttachmentCommandsSayWhatTheyCannotDo()
        {
            await app.LogIn();
            var list = await openAttachments("1001");
            picture(null);
            await tap("Camera");
            await dismiss("no_camera_err");
            await editPicture(list, "Quote");
            await dismiss("not_image_error");
            Assert.Same(list, await shown<RecordListViewModel>());
        }
    }
}
