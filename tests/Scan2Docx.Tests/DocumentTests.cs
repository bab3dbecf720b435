using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using VerticalImageStrip2;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// PDFDocument: the export's output by extension, and the pages it builds.
    /// </summary>
    public class DocumentTests
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "document-tests");

        public DocumentTests()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Writes a JPEG page of the given size whose JFIF header gives its resolution (Mono's
        /// encoder leaves the resolution out) and returns its file.
        /// </summary>
        private string Page(string name, int width, int height, int dpi)
        {
            string file = Path.Combine(_dir, name + ".jpg");
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(file, ImageFormat.Jpeg);
            }
            byte[] data = File.ReadAllBytes(file);
            data[13] = 1;
            data[14] = data[16] = (byte)(dpi >> 8);
            data[15] = data[17] = (byte)dpi;
            File.WriteAllBytes(file, data);
            return file;
        }

        private static string[] PdfPageSizes(string file)
        {
            using (PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
            {
                return pdf.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point) + "x" + Math.Round(p.Height.Point)).ToArray();
            }
        }

        /// <summary>
        /// Runs the main window's export of the items into the file and waits for its end.
        /// </summary>
        private static void Export(ICScannerApplication app, List<ImageItem> items, string file)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(ICScannerApplication).GetMethod("ExportPDF", flags).Invoke(app, new object[] { items, file });
            ManualResetEvent done = (ManualResetEvent)typeof(ICScannerApplication).GetField("_waitEvent", flags).GetValue(app);
            while (!done.WaitOne(10)) Application.DoEvents();
        }

        [Fact]
        public void ExportWritesEveryPageInOrderInTheFormatOfTheExtension()
        {
            // A settings folder that names the language, and an empty temp folder, so the window
            // starts without asking.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            Directory.CreateDirectory(Path.Combine(_dir, "Scan2Docx"));
            File.WriteAllText(Path.Combine(_dir, "Scan2Docx", "config.xml"), "<config><common><language>en-US</language></common></config>");
            string temp = Path.Combine(Path.GetTempPath(), "Scan2Docx", "temp");
            if (Directory.Exists(temp)) Directory.Delete(temp, true);

            ICScannerApplication app = new ICScannerApplication();
            try
            {
                app.Show();
                Application.DoEvents();
                // A 3 x 2 inch page, an imported PDF with one 2 x 3 inch page, a 1 x 1 inch page.
                using (PDFDocument pdf = new PDFDocument(app))
                using (Bitmap b = new Bitmap(Page("b", 200, 300, 100)))
                {
                    pdf.AddImage(b, "b.jpg", 100, 80);
                    pdf.Save(Path.Combine(_dir, "b.pdf"));
                }
                List<ImageItem> items = new List<ImageItem> { new ImageItem(app, Page("a", 300, 200, 100)), new ImageItem(app, Path.Combine(_dir, "b.pdf")), new ImageItem(app, Page("c", 50, 50, 50)) };

                Export(app, items, Path.Combine(_dir, "out.pdf"));
                Export(app, items, Path.Combine(_dir, "out.docx"));
                Export(app, items, Path.Combine(_dir, "out.doc"));

                Assert.Equal(new[] { "216x144", "144x216", "72x72" }, PdfPageSizes(Path.Combine(_dir, "out.pdf")));
                using (WordprocessingDocument docx = WordprocessingDocument.Open(Path.Combine(_dir, "out.docx"), false))
                {
                    // Picture widths in EMU, 914400 to the inch; the PDF page is drawn as a picture.
                    Assert.Equal(new[] { 2743200L, 1828800L, 914400L }, docx.MainDocumentPart.Document.Descendants<DW.Extent>().Select(e => e.Cx.Value));
                }
                string rtf = File.ReadAllText(Path.Combine(_dir, "out.doc"));
                Assert.StartsWith(@"{\rtf1", rtf);
                // Picture widths in twips, 1440 to the inch.
                Assert.Equal(new[] { "4320", "2880", "1440" }, Regex.Matches(rtf, @"\\picwgoal(\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
            }
            finally
            {
                app.Close();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            }
        }

        [Fact]
        public void PageAddedBetweenItemsIsTakenByTheNextImageOrDocument()
        {
            string docx = Path.Combine(_dir, "text.docx");
            using (WordprocessingDocument word = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                word.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Imported text")))));
            }
            using (Form owner = new Form())
            using (PDFDocument doc = new PDFDocument(owner))
            using (Bitmap a = new Bitmap(Page("a", 300, 200, 100)))
            {
                // The printer's order: an item, then a page for the next item.
                doc.AddImage(a, "a.jpg", 100, 80);
                doc.AddPage();
                doc.AddDocument(docx);
                doc.AddPage();
                doc.AddImage(a, "a.jpg", 50, 80);
                Assert.Equal(3, doc.Pages);
                doc.Save(Path.Combine(_dir, "print.pdf"));
            }
            Assert.Equal(new[] { "216x144", "595x842", "432x288" }, PdfPageSizes(Path.Combine(_dir, "print.pdf")));
        }
    }
}
