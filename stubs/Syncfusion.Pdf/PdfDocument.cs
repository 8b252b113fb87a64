// Stands in for Syncfusion's PDF documents and pages (Syncfusion.Pdf, Syncfusion.Pdf.Parsing): a new
// document or one loaded from bytes, its pages, saving; the work is handed on to PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Graphics;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public class PdfPageBase
    {
        internal readonly Sharp.PdfPage Page;
        PdfGraphics graphics;

        internal PdfPageBase(Sharp.PdfPage page)
        {
            Page = page;
        }

        public PdfGraphics Graphics => graphics ?? (graphics = new PdfGraphics(Page));

        /// <summary>
        /// Writes what was drawn into the page's content.
        /// </summary>
        internal void Flush() => graphics?.Close();

        internal static void Save(Sharp.PdfDocument document, IEnumerable pages, Stream stream)
        {
            foreach (PdfPageBase page in pages)
                page.Flush();
            document.Save(stream, false);
        }

        internal static void Close(Sharp.PdfDocument document, IEnumerable pages)
        {
            foreach (PdfPageBase page in pages)
                page.Flush();
            document.Dispose();
        }
    }

    public class PdfPage : PdfPageBase
    {
        internal readonly PdfPageCollection Owner;

        internal PdfPage(Sharp.PdfPage page, PdfPageCollection owner) : base(page)
        {
            Owner = owner;
        }
    }

    public class PdfPageCollection
    {
        readonly Sharp.PdfDocument document;
        internal readonly List<PdfPage> Items = new List<PdfPage>();

        internal PdfPageCollection(Sharp.PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage this[int index] => Items[index];

        /// <summary>
        /// Adds an A4 page at the end.
        /// </summary>
        public PdfPage Add()
        {
            var page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            var added = new PdfPage(page, this);
            Items.Add(added);
            return added;
        }
    }

    public class PdfDocument : IDisposable
    {
        readonly Sharp.PdfDocument document = new Sharp.PdfDocument();

        public PdfDocument()
        {
            Pages = new PdfPageCollection(document);
        }

        public PdfPageCollection Pages { get; }

        public int PageCount => Pages.Items.Count;

        public void Save(Stream stream) => PdfPageBase.Save(document, Pages.Items, stream);

        /// <summary>
        /// The completely argument is ignored here and the PDFsharp document is always disposed,
        /// whereas Syncfusion disposes fully only when it is true.
        /// </summary>
        public void Close(bool completely) => PdfPageBase.Close(document, Pages.Items);

        public void Dispose() => Close(true);
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : IDisposable
    {
        readonly Sharp.PdfDocument document;

        public PdfLoadedDocument(byte[] file)
        {
            document = PdfReader.Open(new MemoryStream(file), PdfDocumentOpenMode.Modify);
            Pages = new PdfLoadedPageCollection();
            foreach (var page in document.Pages)
                Pages.Items.Add(new PdfPageBase(page));
        }

        public PdfLoadedPageCollection Pages { get; }

        public void Save(Stream stream) => PdfPageBase.Save(document, Pages.Items, stream);

        /// <summary>
        /// As in PdfDocument.Close, completely is ignored here and the loaded document is always
        /// disposed.
        /// </summary>
        public void Close(bool completely) => PdfPageBase.Close(document, Pages.Items);

        public void Dispose() => Close(true);
    }

    public class PdfLoadedPageCollection : IEnumerable
    {
        internal readonly List<PdfPageBase> Items = new List<PdfPageBase>();

        public int Count => Items.Count;

        public PdfPageBase this[int index] => Items[index];

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
