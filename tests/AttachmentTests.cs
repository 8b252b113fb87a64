using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Attachments of an order: from the camera, the gallery, the file explorer and another app's
    /// share, an edited picture, each sent to the server on the next sync; opening an attachment.
    /// </summary>
    [Collection("App")]
    public class AttachmentTests
    {
        readonly AppFixture app;

        public AttachmentTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Orders tile, the order's row, then its Attachments command.
        /// </summary>
        async Task<RecordListViewModel> openAttachments(string orderNo)
        {
            await app.Order(orderNo);
            await app.TapItem("OrderAttachments");
            return await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel is RecordListViewModel l && l.RecList.Name == "OrderAttachmentsList" ? l : null);
        }

        /// <summary>
        /// OK on the new attachment's page; returns the description it showed.
        /// </summary>
        async Task<string> confirmNewAttachment(RecordListViewModel list)
        {
            var count = await app.Run(() => list.Items.Count);
            var page = await app.Next<PageViewModel>(null);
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
                await app.TapItem(command);
                if (sent.Count == 0)
                {
                    // The mandatory description, emptied, is asked for; the photo stays.
                    var page = await app.Next<PageViewModel>(null);
                    var desc = await app.Run(() => page.Fields.First(f => f.ColumnName == "Description"));
                    var shown = await app.Run(() => desc.DisplayText);
                    await app.Run(async () =>
                    {
                        await desc.SetValue("");
                        page.EditOkCommand.Execute(null);
                    });
                    Assert.Equal("Description must be filled in", await app.Ok());
                    await app.Run(() => desc.SetValue(shown));
                }
                sent.Add((await confirmNewAttachment(list), bytes));
            }
            // A file shared from another app is attached to the attachment list shown.
            Start.Program.Deliver("share " + dataSetFile("items/table.png"));
            sent.Add((await confirmNewAttachment(list), File.ReadAllBytes(dataSetFile("items/table.png"))));
            // Two files shared together are attached one after the other; the next share replaces them.
            var count = await app.Run(() => list.Items.Count);
            Start.Program.Deliver("share " + dataSetFile("items/stool.png") + "|" + dataSetFile("guides/quick-start.pdf"));
            PageViewModel shared = null;
            foreach (var file in new[] { "items/stool.png", "guides/quick-start.pdf" })
            {
                shared = await app.Next<PageViewModel>(shared);
                sent.Add((await app.Run(() => shared.Fields.First(f => f.ColumnName == "Description").DisplayText), File.ReadAllBytes(dataSetFile(file))));
                await app.Run(() => shared.EditOkCommand.Execute(null));
            }
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == list && list.Items.Count == count + 2);
            Start.Program.Deliver("share " + dataSetFile("orders/1001-terms.html"));
            sent.Add((await confirmNewAttachment(list), File.ReadAllBytes(dataSetFile("orders/1001-terms.html"))));
            await app.RunSync();

            Assert.Equal(new[] { "Photo 1", "Photo 2", "Attachment 1", "1001-quote", "Attachment 2", "Attachment 3", "Attachment 4", "Attachment 5" }, sent.Select(s => s.Item1));
            var stored = serverAttachments("1003");
            foreach (var (desc, bytes) in sent)
                Assert.Equal(bytes, Assert.Single(stored, s => s.desc == desc).file);
        }

        /// <summary>
        /// Edit picture on the row, then in the editor's own header: turn the picture a quarter,
        /// then Save.
        /// </summary>
        async Task rotatePicture(RecordListViewModel list, string desc)
        {
            await editPicture(list, desc);
            await app.Next<ImageEditorViewModel>(null);
            await app.Run(() =>
            {
                var editor = ((Xamarin.Forms.Layout<Xamarin.Forms.View>)((ContentPage)App.INSTANCE.CurrentPage).ChildView).Children.OfType<Syncfusion.SfImageEditor.XForms.SfImageEditor>().Single();
                editor.Rotate();
                editor.Save();
            });
        }

        /// <summary>
        /// Taps the row; the file the device's viewer was asked to open.
        /// </summary>
        async Task<string> openAttachment(RecordListViewModel list, string desc)
        {
            var printed = app.AppOutput.Length;
            var row = await app.WaitFor(() => list.Items?.FirstOrDefault(r => r.FileDesc.DisplayText == desc));
            await app.Run(() => list.TapCommandForRecord(row).Execute(row));
            return await app.WaitFor(() => app.AppOutput.Substring(printed).Split('\n').FirstOrDefault(l => l.StartsWith("open file: "))?.Substring(11).Trim());
        }

        static (int, int) size(byte[] picture)
        {
            var info = SixLabors.ImageSharp.Image.Identify(picture);
            return (info.Width, info.Height);
        }

        /// <summary>
        /// An edited stored picture is added as a new one; a picture from the gallery
        /// not yet synced is edited in place and opens from the device's copy, before and after
        /// the sync.
        /// </summary>
        [Fact]
        public async Task EditedPictureOfAStoredAttachmentIsAddedAsANewOne()
        {
            await app.LogIn();
            var list = await openAttachments("1002");
            await rotatePicture(list, "Sketch");
            var desc = await confirmNewAttachment(list);
            picture("orders/1002-sketch.png");
            await app.TapItem("Gallery");
            var added = await confirmNewAttachment(list);
            await rotatePicture(list, added);
            await app.Next<RecordListViewModel>(null);
            Assert.Equal((32, 64), size(File.ReadAllBytes(await openAttachment(list, added))));
            await app.RunSync();

            Assert.Equal((32, 64), size(Assert.Single(serverAttachments("1002"), s => s.desc == desc).file));
            Assert.Equal((32, 64), size(Assert.Single(serverAttachments("1002"), s => s.desc == added).file));
            Assert.Equal((32, 64), size(File.ReadAllBytes(await openAttachment(await openAttachments("1002"), added))));
        }

        /// <summary>
        /// A picture over the image size limit the user set (100 KB) is compressed under it,
        /// whatever the case of its extension; among pictures picked together, one that can't be
        /// compressed loses its own record only.
        /// </summary>
        [Fact]
        public async Task OversizePicturesAreCompressedAndOneThatCannotBeLosesOnlyItsRecord()
        {
            await app.LogIn();
            var list = await openAttachments("1001");
            var noise = new byte[800 * 800 * 3];
            new System.Random(1).NextBytes(noise);
            var big = Path.Combine(app.AppData, "BIG.PNG");
            SixLabors.ImageSharp.ImageExtensions.SaveAsPng(SixLabors.ImageSharp.Image.LoadPixelData<SixLabors.ImageSharp.PixelFormats.Rgb24>(noise, 800, 800), big);
            await app.Run(() => AdvancedSettings.SetImageMaxFileSizeValue(100));
            // Shared from another app, with an upper-case extension.
            Start.Program.Deliver("share " + big);
            var shared = await confirmNewAttachment(list);
            await app.WaitFor(() => !Peripherals.ProcessingAttachment);
            Assert.InRange(new FileInfo(await openAttachment(list, shared)).Length, 1, 100 * 1024);

            // Picked together from the gallery: an oversize file that is no picture, then a
            // picture; the first fails to compress and is dropped with an error, the second stays.
            picture("items/stool.png");
            File.WriteAllBytes(Path.Combine(app.AppData, "pictures", "a-broken.png"), noise);
            await app.Run(() => AdvancedSettings.SetImageMaxFileSizeValue(100));
            await app.TapItem("Gallery");
            var broken = await app.Next<PageViewModel>(null);
            Assert.StartsWith("Can't copy", await app.Ok());
            await app.Run(() => broken.EditOkCommand.Execute(null));
            Assert.Equal("too_big_file", await app.Ok());
            var stool = await app.Next<PageViewModel>(broken);
            var kept = await app.Run(() => stool.Fields.First(f => f.ColumnName == "Description").DisplayText);
            await app.Run(() => stool.EditOkCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == list && !App.INSTANCE.NavigationInProgress);
            await app.RunSync();
            Assert.Equal(File.ReadAllBytes(dataSetFile("items/stool.png")), Assert.Single(serverAttachments("1001"), s => s.desc == kept).file);
            picture(null);
        }

        [Fact]
        public async Task OpeningAnAttachmentDownloadsItFromTheServerAndOpensIt()
        {
            await app.LogIn();
            var list = await openAttachments("1001");
            var opened = await openAttachment(list, "Quote");
            Assert.StartsWith(app.AppData, opened);
            Assert.Equal(File.ReadAllBytes(dataSetFile("orders/1001-quote.pdf")), File.ReadAllBytes(opened));
        }

        [Fact]
        public async Task AttachmentCommandsSayWhatTheyCannotDo()
        {
            await app.LogIn();
            var list = await openAttachments("1001");
            picture(null);
            await app.TapItem("Camera");
            Assert.Equal("no_camera_err", await app.Ok());
            await editPicture(list, "Quote");
            Assert.Equal("not_image_error", await app.Ok());
            Assert.Same(list, await app.Next<RecordListViewModel>(null));
        }
    }
}
