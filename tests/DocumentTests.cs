using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Documents: an order signed on the server's PDF or on one made on the device, a web page
    /// shared and printed as a PDF the server makes, a list exported as text.
    /// </summary>
    [Collection("App")]
    public class DocumentTests
    {
        readonly AppFixture app;

        public DocumentTests(AppFixture app) => this.app = app;

        static T find<T>(Xamarin.Forms.Element e) where T : Xamarin.Forms.Element =>
            e as T ?? ((Xamarin.Forms.IElementController)e).LogicalChildren.Select(find<T>).FirstOrDefault(c => c != null);

        /// <summary>
        /// The user signs on the pad: the screen lays the page out, and the pad's renderer hands
        /// on the strokes drawn.
        /// </summary>
        Task draw() => app.Run(() =>
        {
            var page = App.INSTANCE.CurrentPage;
            page.ForceLayout();
            find<SignaturePadView>(page).GetPointsFunc = () => new[] { new Syncfusion.Drawing.PointF(10, 10), new Syncfusion.Drawing.PointF(60, 40), new Syncfusion.Drawing.PointF(110, 15) };
        });

        /// <summary>
        /// Signs on the signature page, OK, then OK on each attachment page that comes up; back on
        /// the order, the description the (last) attachment got.
        /// </summary>
        async Task<string> signAndKeep(int attachments = 1)
        {
            var sign = await app.Next<SignatureViewModel>(null);
            await draw();
            await app.Run(() => sign.EditOkCommand.Execute(null));
            string desc = null;
            PageViewModel entry = null;
            for (int i = 0; i < attachments; i++)
            {
                var last = entry;
                entry = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel is PageViewModel p && !(p is SignatureViewModel) && p != last && p.IsEditMode ? p : null);
                desc = await app.Run(() => entry.Fields.First(f => f.ColumnName == "Description").DisplayText);
                await app.Run(() => entry.EditOkCommand.Execute(null));
            }
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is PageViewModel p && p.Title == "Order");
            return desc;
        }

        /// <summary>
        /// The file the server stored for the order's attachment with this description.
        /// </summary>
        string serverAttachment(string orderKey, string desc)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.ServerData, "state.json")));
            var row = doc.RootElement.GetProperty("Rows").GetProperty("OrderAttachments").EnumerateObject().Select(p => p.Value.GetProperty("d"))
                .Single(d => d[1].GetString() == orderKey && d[3].GetString() == desc);
            return Path.Combine(app.ServerData, row[2].GetString().TrimStart('.', '/'));
        }

        /// <summary>
        /// The operators of the PDF's first page.
        /// </summary>
        static List<string> operators(string pdf)
        {
            using var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
            return ContentReader.ReadContent(doc.Pages[0]).OfType<COperator>().Select(o => o.Name).ToList();
        }

        /// <summary>
        /// The file named last on the first line the app printed after the mark that starts
        /// with the prefix ("share: title: file", "open file: file").
        /// </summary>
        Task<string> printed(int mark, string prefix) =>
            app.WaitFor(() => app.AppOutput.Substring(mark).Split('\n').FirstOrDefault(l => l.StartsWith(prefix))?.Split(": ").Last().Trim());

        [Fact]
        public async Task SigningOnlineStoresTheServersPdfSignedAsAnAttachment()
        {
            await app.LogIn();
            await app.Order("1001");
            await app.TapItem("SignOrder");
            // The signature box shows the order's number and customer, carried by the command.
            var sign = await app.Next<SignatureViewModel>(null);
            Assert.Equal(("1001", "Green Office Ltd"), await app.Run(() => (Taps.Shown(sign, "OrderNo"), Taps.Shown(sign, "CustName"))));
            var desc = await signAndKeep();
            await app.RunSync();

            var signed = operators(serverAttachment("1001", desc));
            Assert.Contains("'", signed);       // the server's document lines
            Assert.Contains("l", signed);       // the strokes drawn over it
            Assert.Contains("S", signed);

            // Signing to keep the signature also stores the signature alone, as a second PDF.
            await app.Order("1001");
            await app.TapItem("SignOrderCopy");
            desc = await signAndKeep(2);
            await app.RunSync();
            var copy = serverAttachment("1001", desc);
            Assert.EndsWith("-signature.pdf", copy);
            Assert.DoesNotContain("'", operators(copy));
            Assert.Contains("S", operators(copy));
        }

        [Fact]
        public async Task SigningOfflineStoresAPdfMadeOnTheDeviceAsAnAttachment()
        {
            await app.LogIn();
            await app.Order("1003");
            await app.TapItem("SignOrderOffline");
            var desc = await signAndKeep();
            await app.RunSync();

            var signed = operators(serverAttachment("1003", desc));
            Assert.DoesNotContain("'", signed);
            Assert.Contains("Tj", signed);      // the order's fields, written on the device
            Assert.Contains("S", signed);

            // Signature templates: from the orders list the template attachments are downloaded,
            // and an order is then signed on its template, without the server's document.
            var orders = await app.OpenList("Orders");
            await listMenu(orders, "DownloadSignatures");
            Assert.Equal("1 files downloaded", await app.Ok());
            var template = await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select Path from Templates where ChildTableName = 'OrderAttachments' and Id = '1003'").Single()[0] as string);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(app.DataSetFile), "attachments", "orders", "1003-delivery.pdf")), File.ReadAllBytes(template));
            await app.Order("1003");
            await app.TapItem("SignOrderOffline");
            desc = await signAndKeep();
            await app.RunSync();
            signed = operators(serverAttachment("1003", desc));
            Assert.Contains("'", signed);       // the template's lines
            Assert.Contains("S", signed);

            // The documents to sign of the orders listed are prepared the same way.
            orders = await app.OpenList("Orders");
            await app.Run(() =>
            {
                orders.ShowSearchCommand.Execute(null);
                orders.SearchText = "1002";
            });
            await app.WaitFor(() => orders.Items.Count == 1);
            await listMenu(orders, "PrepareSignatures");
            Assert.Equal("1 files downloaded", await app.Ok());
            var prepared = await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select Path from Templates where TableName = 'Orders' and Id = '1002'").Single()[0] as string);
            Assert.Contains("'", operators(prepared));
        }

        Task listMenu(RecordListViewModel list, string name) => app.Run(() =>
        {
            var c = list.ToolbarItems.OfType<Command>().First(i => i.Name == name);
            c.MenuItemCommand.Execute(c.MenuItemCommandParameter);
        });

        [Fact]
        public async Task SignatureWithoutStrokesIsRefusedAndCancelLeavesTheOrder()
        {
            await app.LogIn();
            var order = await app.Order("1001");
            await app.TapItem("SignOrder");
            var sign = await app.Next<SignatureViewModel>(null);
            await app.Run(() => sign.EditOkCommand.Execute(null));
            var popup = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("empty_signature", popup.Message);
            await app.Run(() => popup.OkButtonCommand.Execute(null));
            await app.Run(() => sign.EditCancelCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order);
        }

        [Fact]
        public async Task WebPageIsSharedAndPrintedAsAPdfTheServerMakes()
        {
            await app.LogIn();
            await app.Order("1001");
            await app.TapItem("OrderAttachments");
            var list = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel is RecordListViewModel l && l.RecList.Name == "OrderAttachmentsList" ? l : null);
            await app.Run(() =>
            {
                var terms = list.Items.First(r => r.FileDesc.DisplayText == "Terms");
                list.TapCommandForRecord(terms).Execute(terms);
            });
            var web = await app.Next<WebLinkViewModel>(null);
            Assert.Equal("Terms", web.Title);
            Assert.EndsWith("1001-terms.html", web.Link.Url);

            var mark = app.AppOutput.Length;
            await app.TapItem("Share");
            var shared = await printed(mark, "share: ");
            Assert.EndsWith(".pdf", shared);
            await app.TapItem("Print");
            Assert.Equal(shared, await printed(mark, "open file: "));
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(shared));
            Assert.StartsWith("%PDF", text);
            Assert.Contains("(Delivery within 14 days.)", text);
        }

        [Fact]
        public async Task ItemsListIsExportedAsTextAndShared()
        {
            await app.LogIn();
            var items = await app.OpenList("Items");
            var mark = app.AppOutput.Length;
            await app.TapItem("ExportAsText");
            var file = await printed(mark, "share: ");

            var lines = File.ReadAllText(file, Encoding.Unicode).TrimEnd('\n').Split('\n');
            Assert.Equal("Item\tCategory\tImage\tNo.\tPrice", lines[0]);
            Assert.Equal(await app.Run(() => items.Items.Select(r => r.FindField("PartName", true).DisplayText).ToArray()), lines.Skip(1).Select(l => l.Split('\t')[0]));
        }
    }
}
