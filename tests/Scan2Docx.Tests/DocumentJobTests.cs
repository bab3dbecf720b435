/*
 * Runs document jobs of the real main window. The constructor points XDG_CONFIG_HOME at a fresh
 * folder that holds a config with a language, removes the program's temp folder, shows the window,
 * and sets DocumentExport.TempPath to the test's own temp folder. Page and Document write files
 * there and wrap them as ImageItem. Tests call exports directly or reach private members by name
 * through reflection. Answer answers dialogs from a WinForms timer on the UI thread. Jobs that
 * finish on another thread are awaited by pumping DoEvents until _waitEvent is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using VerticalImageStrip2;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// The document jobs of the main window: save as images, the overwrite question, the export's
    /// cancel, printing, the import's names and a plug-in's printing through FaxPrinter. Printing
    /// goes to a preview print controller; Mono still wants an installed printer for it.
    /// </summary>
    public class DocumentJobTests : IDisposable
    {
        /// <summary>
        /// Every member reached by reflection is private and per instance. If one is renamed,
        /// GetField or GetMethod returns null and the test fails with a null reference.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// _temp and _out lie inside _dir, so deleting _dir clears all three before each test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "document-job-tests");
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "document-job-tests", "temp");
        private readonly string _out = Path.Combine(Path.GetTempPath(), "document-job-tests", "out");
        private readonly ICScannerApplication _app;

        /// <summary>
        /// The main window with a settings folder naming the language and an empty temp folder,
        /// so it starts without asking; a folder of pages and an output folder.
        /// </summary>
        public DocumentJobTests()
        {
            // Removing the previous run's folders lets counts, such as the eight files in _out,
            // start from empty.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
            Directory.CreateDirectory(_temp);
            Directory.CreateDirectory(_out);
            // The config written below is read from under this variable, and the language it names
            // lets the window start without asking.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            Directory.CreateDirectory(Path.Combine(_dir, "Scan2Docx"));
            File.WriteAllText(Path.Combine(_dir, "Scan2Docx", "config.xml"), "<config><common><language>en-US</language></common></config>");
            // This is the program's own temp folder, not _temp. It is deleted so the window finds
            // it empty.
            string temp = Path.Combine(Path.GetTempPath(), "Scan2Docx", "temp");
            if (Directory.Exists(temp)) Directory.Delete(temp, true);
            _app = new ICScannerApplication();
            _app.Show();
            // Lets the newly shown window handle its pending messages before a test begins.
            Application.DoEvents();
            // This is set after the window is built; from here on DocumentExport and Page use
            // _temp.
            DocumentExport.TempPath = _temp;
        }

        /// <summary>
        /// The folders stay behind here; the next constructor deletes them.
        /// </summary>
        public void Dispose()
        {
            _app.Close();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        }

        /// <summary>
        /// Writes a page of the given size and resolution into the temp folder through the
        /// program's own image saving and returns it as a page of the strip.
        /// </summary>
        private ImageItem Page(string name, int width, int height, float dpi)
        {
            // The page is cleared to black, so print tests can find its drawn area by brightness.
            // SetResolution gives the dpi that saving keeps and that printing sizes by.
            string file = Path.Combine(_temp, name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
                bmp.SetResolution(dpi, dpi);
                DocumentExport.SaveImage(bmp, file, 90);
            }
            return new ImageItem(_app, file);
        }

        /// <summary>
        /// This writes text, not a real document: the save test only reads the copy back as this
        /// text.
        /// </summary>
        private ImageItem Document(string name)
        {
            File.WriteAllText(Path.Combine(_temp, name), "document " + name);
            return new ImageItem(_app, Path.Combine(_temp, name));
        }

        /// <summary>
        /// Calls <paramref name="answer"/> with each window of type T that opens while the
        /// returned timer runs.
        /// </summary>
        private static System.Windows.Forms.Timer Answer<T>(Action<T> answer) where T : Form
        {
            // Ticks run on the UI thread whenever messages are pumped, including inside a modal
            // dialog's own loop, so windows shown with ShowDialog still get answered.
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open windows first, because an answer may close one while
                // OpenForms is read. A window still visible at the next tick is answered again.
                foreach (T window in Application.OpenForms.OfType<T>().Where(w => w.Visible).ToList()) answer(window);
            };
            timer.Start();
            // The caller disposes the timer with using, which stops its ticks.
            return timer;
        }

        private static Type Internal(string name)
        {
            // Finds program types that the tests cannot name directly, by their full name in
            // Scan2Docx. An unknown name gives null.
            return typeof(ICScannerApplication).Assembly.GetType("Scan2Docx." + name);
        }

        private static void Click(Form window, string button, string handler)
        {
            // Calls the private click handler with the private button as sender, as a real click
            // on that button would.
            window.GetType().GetMethod(handler, Flags).Invoke(window, new object[] { window.GetType().GetField(button, Flags).GetValue(window), EventArgs.Empty });
        }

        [Fact]
        public void SaveWritesEachPageAsTheChosenTypeUnderTheCustomNameAndCopiesDocuments()
        {
            // One page and one document, so both kinds of item are saved under consecutive
            // numbers.
            List<ImageItem> items = new List<ImageItem> { Page("a.jpg", 300, 200, 150), Document("b.pdf") };

            // A custom name "scan" with start 3 gives scan_3 for the first item and scan_4 for the
            // second. The page is written as .jpeg whatever its source extension.
            DocumentExport.SaveItems(_app, items, _out, DocumentExport.eImageFormat.JPEG, 80, true, "scan", 3);

            using (Bitmap saved = new Bitmap(Path.Combine(_out, "scan_3.jpeg")))
            {
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
                Assert.Equal(new Size(300, 200), saved.Size);
                // The 150 dpi set in Page survives the save as JPEG.
                Assert.Equal(150, saved.HorizontalResolution);
            }
            // The document is copied unchanged and keeps its .pdf extension under the next number.
            Assert.Equal("document b.pdf", File.ReadAllText(Path.Combine(_out, "scan_4.pdf")));
        }

        [Fact]
        public void ExistingFilesAreOverwrittenSkippedOrTheSaveStopsAsAnswered()
        {
            List<ImageItem> items = new List<ImageItem> { Page("a.jpg", 30, 20, 96), Document("b.pdf"), Page("c.jpg", 30, 20, 96), Page("d.jpg", 30, 20, 96) };
            string[] targets = { "a.jpeg", "b.pdf", "c.jpeg", "d.jpeg" };
            Func<string[]> oldOnes = () => targets.Where(t => File.ReadAllText(Path.Combine(_out, t)) == "old").ToArray();
            // Answers are used in item order, one per warning. The first save asks a, b, c, d with
            // Yes, Yes, No, Cancel. The second asks only a and b, each Yes to all. The third
            // answers q_1 Yes, q_2 No, q_3 No and q_4 Yes to all.
            var answers = new Queue<string>(new[] { "cmdYes", "cmdYes", "cmdNo", "cmdCancel", "cmdYesAll", "cmdYesAll", "cmdYes", "cmdNo", "cmdNo", "cmdYesAll" });
            // Every target already exists with the text "old", so each one raises a warning.
            foreach (string t in targets) File.WriteAllText(Path.Combine(_out, t), "old");

            // Click passes the named button to Answer_Click, which tells the handler which answer
            // was chosen.
            using (Answer<SaveWarning>(w => Click(w, answers.Dequeue(), "Answer_Click")))
            {
                DocumentExport.SaveItems(_app, items, _out, DocumentExport.eImageFormat.JPEG, 80, false, "", 0);
                // Yes replaces the image and the document, No keeps c, Cancel stops before d.
                Assert.Equal(new[] { "c.jpeg", "d.jpeg" }, oldOnes());

                // The targets are reset so the second save warns again.
                foreach (string t in targets) File.WriteAllText(Path.Combine(_out, t), "old");
                DocumentExport.SaveItems(_app, items, _out, DocumentExport.eImageFormat.JPEG, 80, false, "", 0);
                // Yes to all is asked once for the images and once for the documents.
                Assert.Empty(oldOnes());

                // Custom names: a page answered No keeps its number, the next page takes the next.
                targets = new[] { "q_1.jpeg", "q_2.pdf", "q_3.jpeg", "q_4.jpeg" };
                foreach (string t in targets) File.WriteAllText(Path.Combine(_out, t), "old");
                DocumentExport.SaveItems(_app, items, _out, DocumentExport.eImageFormat.JPEG, 80, true, "q", 1);
            }
            // An empty queue shows that exactly ten warnings came up: four, two and four.
            Assert.Empty(answers);
            // q_2 and q_3 were answered No and keep "old"; q_1 and q_4 were overwritten.
            Assert.Equal(new[] { "q_2.pdf", "q_3.jpeg" }, oldOnes());
            // Eight files means the four plain names plus the four custom ones. A No or a Cancel
            // never writes under another name.
            Assert.Equal(8, Directory.GetFiles(_out).Length);
        }

        [Fact]
        public void CanceledExportWritesNothingWhileTheTitleShowsItRunning()
        {
            // Twenty items share one 2000 x 2000 page, so the export lasts long enough for its
            // progress window to be cancelled.
            string page = Page("big.jpg", 2000, 2000, 200).Filename;
            List<ImageItem> items = Enumerable.Range(0, 20).Select(i => new ImageItem(_app, page)).ToList();
            string file = Path.Combine(_out, "out.pdf");
            string title = null;

            // Until the title changes, ticks leave the progress window alone. The first tick after
            // the change records the title and presses Cancel.
            using (Answer<ProgressWindow>(w =>
            {
                if (_app.Text == "Scan2Docx") return;
                title = _app.Text;
                Click(w, "cmdCancel", "cmdCancel_Click");
            }))
            {
                // The export is awaited through _waitEvent after ExportPDF returns. Waiting 10 ms
                // at a time lets DoEvents keep the timer and the progress window running.
                typeof(ICScannerApplication).GetMethod("ExportPDF", Flags).Invoke(_app, new object[] { items, file });
                ManualResetEvent done = (ManualResetEvent)typeof(ICScannerApplication).GetField("_waitEvent", Flags).GetValue(_app);
                while (!done.WaitOne(10)) Application.DoEvents();
            }
            // The title showed the job while it ran. After Cancel no PDF is left and the title is
            // back to the plain name.
            Assert.StartsWith("Scan2Docx - ", title);
            Assert.False(File.Exists(file));
            Assert.Equal("Scan2Docx", _app.Text);
        }

        [Fact]
        public void ExportWithADamagedPageShowsAnErrorAndClosesItsProgress()
        {
            ImageItem page = Page("damaged.jpg", 30, 20, 96);
            // The file keeps its image name but now holds text, so it cannot be decoded.
            File.WriteAllText(page.Filename, "damaged");
            int messages = 0;
            bool forced = false;
            Stopwatch watch = new Stopwatch();
            // The message comes from the export's thread and is answered there; a progress window
            // still open 15 s later is closed, so that the export returns.
            using (Answer<Form>(w =>
            {
                // messages++ == 0 is true only for the first message box. That box is closed
                // through BeginInvoke on its own thread, and the stopwatch starts.
                if (w.GetType().Name == "MessageBoxForm" && messages++ == 0)
                {
                    watch.Start();
                    w.BeginInvoke(new Action(w.Close));
                }
                else if (w is ProgressWindow && watch.ElapsedMilliseconds > 15000)
                {
                    forced = true;
                    w.Close();
                }
            }))
            {
                typeof(ICScannerApplication).GetMethod("ExportPDF", Flags).Invoke(_app, new object[] { new List<ImageItem> { page }, Path.Combine(_out, "out.pdf") });
                ManualResetEvent done = (ManualResetEvent)typeof(ICScannerApplication).GetField("_waitEvent", Flags).GetValue(_app);
                while (!done.WaitOne(10)) Application.DoEvents();
            }
            // The error was shown at least once, and the progress window closed by itself.
            Assert.True(messages > 0);
            Assert.False(forced);
        }

        /// <summary>
        /// The pages a print job drew, through a preview print controller put into the
        /// document of <paramref name="printer"/>.
        /// </summary>
        private static PreviewPageInfo[] Preview(object printer, Action print)
        {
            // Swaps the print controller of the printer's private PrintDocument, so the job draws
            // preview images instead of printing. The pages are read only after print returns.
            PrintDocument document = (PrintDocument)printer.GetType().GetField("_printDocument1", Flags).GetValue(printer);
            var preview = new PreviewPrintController();
            document.PrintController = preview;
            print();
            return preview.GetPreviewPageInfo();
        }

        /// <summary>
        /// Anything below half brightness counts as black, the colour of every page that Page
        /// writes.
        /// </summary>
        private static bool Black(PreviewPageInfo page, int x, int y)
        {
            return ((Bitmap)page.Image).GetPixel(x, y).GetBrightness() < 0.5f;
        }

        [Fact]
        public void PrintPutsEachImageOnAPageAndShrinksWideOnesToFit()
        {
            // 17 x 11 inches, wider than the page, and 2 x 1 inches.
            object printer = Activator.CreateInstance(Internal("Printer"), new List<ImageItem> { Page("wide.jpg", 1700, 1100, 100), Page("small.jpg", 200, 100, 100) }, _temp);
            PreviewPageInfo[] pages;
            // The print dialog is answered OK.
            using (Answer<Form>(w => { if (w.Text == "Print") w.DialogResult = DialogResult.OK; }))
            {
                pages = Preview(printer, () => Internal("Printer").GetMethod("Print").Invoke(printer, new object[] { _app, 100f }));
            }

            // One preview page for each image.
            Assert.Equal(2, pages.Length);
            // The preview draws in hundredths of an inch: the wide page fills the page width, at
            // its aspect ratio, the small one keeps its size.
            int width = pages[0].Image.Width, height = (int)(width * 11 / 17.0);
            // The wide page fills the width W at a height of W * 11 / 17; for W = 850 that is 550.
            // Points 5 units inside the top-right and bottom-left corners must be black, and a
            // point 5 below the image must not.
            Assert.True(Black(pages[0], width - 5, 5) && Black(pages[0], 5, height - 5) && !Black(pages[0], 5, height + 5));
            // At 100 dpi the small page is 2 x 1 inches, which is 200 x 100 preview units from the
            // top left. So (195, 95) lies inside it, and (205, 95) and (195, 105) lie just
            // outside.
            Assert.True(Black(pages[1], 195, 95) && !Black(pages[1], 205, 95) && !Black(pages[1], 195, 105));

            // A set with a DOCX page and no PDF is printed as one merged document, here by the
            // installed CUPS-PDF printer into ~/PDF.
            string docx = Path.Combine(_temp, "memo.docx");
            // A minimal DOCX with one paragraph makes a set of an image and a Word page with no
            // PDF.
            using (WordprocessingDocument word = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                word.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Memo")))));
            }
            string printed = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            Directory.CreateDirectory(printed);
            // Files already in the folder are noted, so that the new PDF is the only file added.
            string[] before = Directory.GetFiles(printed);
            printer = Activator.CreateInstance(Internal("Printer"), new List<ImageItem> { Page("p.jpg", 200, 100, 100), new ImageItem(_app, docx) }, _temp);
            using (Answer<Form>(w => { if (w.Text == "Print") w.DialogResult = DialogResult.OK; }))
            {
                Internal("Printer").GetMethod("Print").Invoke(printer, new object[] { _app, 100f });
            }
            int printedPages = 0;
            // Polls for up to 300 x 100 ms = 30 s. The empty catch absorbs failed opens while no
            // single new file exists or it cannot be read yet.
            for (int i = 0; i < 300 && printedPages != 2; i++)
            {
                Thread.Sleep(100);
                try
                {
                    using (PdfDocument pdf = PdfReader.Open(Directory.GetFiles(printed).Except(before).Single(), PdfDocumentOpenMode.Import))
                    {
                        printedPages = pdf.PageCount;
                    }
                }
                catch (Exception)
                {
                }
            }
            // Two pages: the image and the memo, merged into one document.
            Assert.Equal(2, printedPages);
        }

        [Fact]
        public void PrintShrinksTallImagesToThePageHeight()
        {
            // 2 x 30 inches, narrower than the page but taller.
            List<ImageItem> items = new List<ImageItem> { Page("tall.jpg", 200, 3000, 100) };
            object printer = Activator.CreateInstance(Internal("Printer"), items, _temp);
            // FaxPrinter is given the default printer's name, so both jobs can be previewed and
            // checked the same way.
            object fax = Activator.CreateInstance(Internal("FaxPrinter"), items, _temp, new PrinterSettings().PrinterName);
            PreviewPageInfo[] pages;
            using (Answer<Form>(w => { if (w.Text == "Print") w.DialogResult = DialogResult.OK; }))
            {
                pages = Preview(printer, () => Internal("Printer").GetMethod("Print").Invoke(printer, new object[] { _app, 100f }));
            }
            // Send draws through the same private document field, so Preview also captures the fax
            // pages.
            pages = pages.Concat(Preview(fax, () => fax.GetType().GetMethod("Send").Invoke(fax, new object[] { _app }))).ToArray();

            // The whole height is on the page, the width shrunk with it.
            foreach (PreviewPageInfo page in pages)
            {
                // The page is 2 x 30 inches, a ratio of 1 : 15. When its height fills the page,
                // its width is height / 15; for 1100 units that is 73.
                int height = page.Image.Height, width = height / 15;
                Assert.True(Black(page, 5, height - 5) && Black(page, width - 5, 5) && !Black(page, width + 5, 5));
            }
        }

        [Fact]
        public void CanceledOrFailedMergeOfAPrintPrintsNothing()
        {
            // An RTF file joins twenty large pages, so printing first merges them under a progress
            // window that the first timer cancels.
            string page = Page("big.jpg", 2000, 2000, 200).Filename, rtf = Path.Combine(_temp, "d.rtf");
            File.WriteAllText(rtf, @"{\rtf1 Memo}");
            List<ImageItem> items = Enumerable.Range(0, 20).Select(i => new ImageItem(_app, page)).Concat(new[] { new ImageItem(_app, rtf) }).ToList();
            object printer = Activator.CreateInstance(Internal("Printer"), items, _temp);
            bool asked = false;
            // Both timers run at once: one presses Cancel on the progress window, the other notes
            // whether the print dialog opened and cancels it.
            using (Answer<ProgressWindow>(w => Click(w, "cmdCancel", "cmdCancel_Click")))
            using (Answer<Form>(w => { if (w.Text == "Print") { asked = true; w.DialogResult = DialogResult.Cancel; } }))
            {
                Internal("Printer").GetMethod("Print").Invoke(printer, new object[] { _app, 100f });
            }
            // A cancelled merge stops before the print dialog is ever shown.
            Assert.False(asked);

            // A page that cannot be loaded: its error reaches the caller, the window is gone.
            File.WriteAllText(Path.Combine(_temp, "bad.jpg"), "no image");
            // bad.jpg holds text, so loading it fails.
            printer = Activator.CreateInstance(Internal("Printer"), new List<ImageItem> { new ImageItem(_app, Path.Combine(_temp, "bad.jpg"), page), items.Last() }, _temp);
            // Invoke wraps the thrown exception in a TargetInvocationException, so its type is
            // read from InnerException.
            Exception error = Record.Exception(() => Internal("Printer").GetMethod("Print").Invoke(printer, new object[] { _app, 100f }));
            Assert.IsType<ArgumentException>(error.InnerException);
            // No progress window is left open after the failure.
            Assert.Empty(Application.OpenForms.OfType<ProgressWindow>());
        }

        [Fact]
        public void ImportedFilesTakeTheFirstFreeNameInTheTempFolder()
        {
            // photo.png and photo(1).png are both taken, so photo(2).png is expected. A free name
            // such as other.png comes back unchanged.
            File.WriteAllText(Path.Combine(_temp, "photo.png"), "");
            File.WriteAllText(Path.Combine(_temp, "photo(1).png"), "");
            MethodInfo name = typeof(ICScannerApplication).GetMethod("CreateTempTargetFileName", Flags);

            Assert.Equal(Path.Combine(_temp, "photo(2).png"), name.Invoke(_app, new object[] { Path.Combine(_temp, "photo.png") }));
            Assert.Equal(Path.Combine(_temp, "other.png"), name.Invoke(_app, new object[] { Path.Combine(_temp, "other.png") }));
        }

        [Fact]
        public void ImportTakesAFileWhoseExtensionIsUpperCaseAndExportsItAsAnImage()
        {
            // The upper-case PHOTO.JPG is written in _dir, outside _temp, and is imported from
            // there.
            string file = Path.Combine(_dir, "PHOTO.JPG"), pdf = Path.Combine(_out, "photo.pdf");
            using (Bitmap bmp = new Bitmap(30, 20)) bmp.Save(file, ImageFormat.Jpeg);
            DataView strip = (DataView)typeof(ICScannerApplication).GetField("dataView", Flags).GetValue(_app);
            HashSet<Form> messages = new HashSet<Form>();
            // The import dialog is answered with the file; a message is closed.
            using (Answer<Form>(w =>
            {
                // The dialog's window holds its OpenFileDialog in a private owner field. ?. skips
                // windows that have no such field.
                object dialog = w.GetType().GetField("owner", Flags)?.GetValue(w);
                if (dialog is OpenFileDialog)
                {
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Flags).GetValue(dialog)).Text = file;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", Flags).GetValue(dialog)).PerformClick();
                }
                else if (w.GetType().Name == "MessageBoxForm" && messages.Add(w))
                {
                    w.BeginInvoke(new Action(w.Close));
                }
            }))
            {
                typeof(ICScannerApplication).GetMethod("menuItem_ImportFiles_Click", Flags).Invoke(_app, new object[] { _app, EventArgs.Empty });
                // Waits up to 1500 x 10 ms = 15 s for the window to become enabled again, which
                // marks the end of the import.
                for (int i = 0; i < 1500 && !_app.Enabled; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // The item's name is the file name without its upper-case extension.
                Assert.Equal("PHOTO", strip.Items.Single().Name);
                typeof(ICScannerApplication).GetMethod("ExportPDF", Flags).Invoke(_app, new object[] { strip.Items.ToList(), pdf });
                ManualResetEvent done = (ManualResetEvent)typeof(ICScannerApplication).GetField("_waitEvent", Flags).GetValue(_app);
                while (!done.WaitOne(10)) Application.DoEvents();
            }
            // One PDF page and no message show that the upper-case JPG was exported as an image.
            Assert.Empty(messages);
            using (PdfDocument doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, doc.PageCount);
            }
        }

        [Fact]
        public void PluginPrintingSendsEveryPageToTheNamedPrinter()
        {
            string name = new PrinterSettings().PrinterName;
            object fax = Activator.CreateInstance(Internal("FaxPrinter"), new List<ImageItem> { Page("a.jpg", 100, 100, 100), Page("b.jpg", 100, 100, 100) }, _temp, name);
            PrintDocument document = (PrintDocument)fax.GetType().GetField("_printDocument1", Flags).GetValue(fax);

            // One preview page per image, printed on the printer whose name was passed in.
            Assert.Equal(2, Preview(fax, () => fax.GetType().GetMethod("Send").Invoke(fax, new object[] { _app })).Length);
            Assert.Equal(name, document.PrinterSettings.PrinterName);
        }
    }
}
