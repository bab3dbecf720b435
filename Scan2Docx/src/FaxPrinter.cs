/*
 * Sends a list of ImageItem files to the printer named by the service name given to the
 * constructor, and offers page setup and preview dialogs that share one PrintDocument. Send picks
 * one of two paths. When any item is a PDF, RTF, DOCX or DOC file, every item is merged into a
 * PDFDocument on a worker thread behind a modal ProgressWindow, and that document is printed.
 * Otherwise the shared PrintDocument prints one image per page. The page handler walks the item
 * list with the _imagesPrinted counter and resets it to zero after the last page, so a later print
 * or preview starts again from the first item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VerticalImageStrip2;

namespace Scan2Docx
{
    class FaxPrinter
    {
        #region Private

        private PrintDialog _printDialog1 = new PrintDialog();
        private PrintPreviewDialog _printPreview1 = new PrintPreviewDialog();
        private PageSetupDialog _pageSetupDialog = new PageSetupDialog();
        private PrintDocument _printDocument1 = new PrintDocument();
        /// <summary>
        /// Index of the next item for printDocument1_PrintPage; it carries over between the
        /// PrintPage calls of one print job.
        /// </summary>
        private int _imagesPrinted = 0;
        List<ImageItem> _items;
        /// <summary>
        /// The plain image path loads each page from this folder as Name plus Extension, not from
        /// the item's own Filename.
        /// </summary>
        private string _tempPath;
        /// <summary>
        /// Used as PrinterName in both print paths of Send.
        /// </summary>
        private String FaxName = String.Empty;
        #endregion
        public FaxPrinter(List<ImageItem> items, string tempPath, string serviceName)
        {
            FaxName = serviceName;
            // adding items
            _items = items;
            _tempPath = tempPath;

            //event handlers
            _printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PrintPage);

            // All three dialogs share _printDocument1, so settings chosen in page setup also apply
            // to preview and to the plain image print.
            _pageSetupDialog.Document = _printDocument1;
            _printPreview1.Document = _printDocument1;
            _printDialog1.Document = _printDocument1;

            _printPreview1.UseAntiAlias = true;
            // These 5-unit margins are replaced by zero margins when the first image page is
            // printed.
            _printDocument1.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);
        }

        public bool IsValid { get; private set; }

        public void ShowPageSetup()
        {
            if( _pageSetupDialog.ShowDialog() == DialogResult.OK )
            {
                // Only an OK result copies the chosen settings back; a cancel keeps the previous
                // ones.
                _printDocument1.DefaultPageSettings = _pageSetupDialog.PageSettings;
            }
        }

        public void ShowPrintPreview()
        {
            _printPreview1.ShowDialog();
        }

        /// <summary>
        /// If any item is PDF, RTF, DOCX or DOC, the whole set goes through the merge path;
        /// otherwise each image is printed as one page.
        /// </summary>
        public void Send(Control ctrl)
        {
            // OfType drops any null entries from the list.
            var items = _items.OfType<ImageItem>().ToList();
            if( items.Any( item => item.Extension == ".pdf" || item.Extension == ".rtf" || item.Extension == ".docx" || item.Extension == ".doc" ) )
            {
                using (var doc = new PDFDocument(ctrl))
                {
                    if (!CreatePrintDocument(items, doc, ctrl))
                        return;
                    // A new PrintDocument aimed at the fax printer is handed to the PDF document;
                    // _printDocument1 and its page handler take no part in this path.
                    PrinterSettings settings = new PrinterSettings();
                    settings.PrinterName = FaxName;
                    settings.FromPage = 1;
                    PrintDocument printdoc = new PrintDocument();
                    printdoc.PrinterSettings = settings;
                    doc.Print(printdoc);
                }
            }
            else
            {
                var settings = new PrinterSettings();
                settings.PrinterName = FaxName;
                // One page per item, matching the one image drawn per PrintPage call.
                settings.ToPage = items.Count;
                settings.FromPage = 1;
                _printDocument1.PrinterSettings = settings;
                _printDocument1.Print();
            }
        }

        /// <summary>
        /// Merges the items on a worker thread while the modal progress window blocks the caller.
        /// The worker closes the window when it finishes. Returns false when the user canceled; an
        /// image that fails to load is thrown again here, on the caller's thread.
        /// </summary>
        private bool CreatePrintDocument(List<ImageItem> imageItems, PDFDocument doc, Control ctrl)
        {
            var count = 0;
            Exception error = null;
            var win = new ProgressWindow(imageItems.Count);
            win.TopLevel = true;
            // The window is created on the calling thread, so the worker makes every change to it
            // through ctrl.Invoke.
            new Thread( () => 
            {
                // Missing files are dropped first, so count and the look-ahead below both index
                // the filtered list.
                imageItems = imageItems.Where(i => File.Exists(i.Filename)).ToList();
                imageItems.ForEach(item =>
                {
                    // After a cancel or a failure the remaining items are passed over.
                    if (win.isCanceled || error != null)
                        return;
                    ctrl.Invoke(new Action(() => { win.Info = item.Name; }));
                    if(item.Extension == ".jpg")
                    {
                        try
                        {
                            using (Bitmap bitmap = new Bitmap(item.Filename))
                            {
                                doc.AddImage(bitmap, item.Filename, 221.71f, 50);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is stored rather than thrown, because an exception on
                            // the worker thread would not reach the caller, and count stays at the
                            // failed item.
                            error = ex;
                            return;
                        }
                    }
                    else
                    {
                        doc.AddDocument(item.Filename);
                    }
                    // For items jpg, docx, pdf, a page break is added after the jpg but not after
                    // the docx, because the item that follows the docx is a PDF.
                    if (count + 1 < imageItems.Count && imageItems[count+1].Extension != ".pdf")
                    {
                        doc.AddPage();
                    }
                    count++;
                    ctrl.Invoke(new Action(() => { win.Value = count; }));
                    if (win.isCanceled)
                    {
                        ctrl.Invoke(new Action(() => { win.Close(); }));
                    }
                });
                // This ends the modal ShowDialog below, whether the loop finished, was canceled or
                // stopped at an error.
                ctrl.Invoke(new Action(()=>{ win.Close(); }));
            } ).Start();
            win.ShowDialog(ctrl);
            win.Dispose();
            if (error != null)
                throw error;
            // On a cancel this returns false, and Send then prints nothing.
            return !win.isCanceled;
        }

        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (_imagesPrinted < _items.Count)
            {
                var item = _items[_imagesPrinted++];
                var path = Path.Combine(_tempPath, item.Name + item.Extension);
                if (File.Exists(path))
                {
                    using (Bitmap bitmap = new Bitmap(path))
                    {
                        // With zero margins each page, the drawable area is the whole paper size.
                        _printDocument1.DefaultPageSettings.Margins = new Margins(0,0,0,0);
                        var pageSettings = _printDocument1.DefaultPageSettings;
                        var width = pageSettings.PaperSize.Width - (pageSettings.Margins.Right + pageSettings.Margins.Left);
                        var height = pageSettings.PaperSize.Height - (pageSettings.Margins.Bottom + pageSettings.Margins.Top);

                        // The bitmap size is turned into hundredths of an inch, the unit of
                        // PaperSize; 3000 pixels at 300 dpi give 1000.
                        float bmp_width = bitmap.Width / bitmap.HorizontalResolution * 100.0f;
                        float bmp_height = bitmap.Height / bitmap.VerticalResolution * 100.0f;

                        float res = bitmap.HorizontalResolution;
                        
                        if (bmp_width > width || bmp_height > height)
                        {
                            // The resolution is raised until the larger overflow fits. On 850 x
                            // 1100 paper, a 3000 x 2000 pixel bitmap gives max(352.9, 181.8) =
                            // 352.9, and it is drawn 3000*100/352.9 = 850 wide. Images that
                            // already fit keep their own horizontal resolution.
                            res = Math.Max(bitmap.Width / (float)width * 100.0f, bitmap.Height / (float)height * 100.0f);
                        }

                        bitmap.SetResolution(res, res);
                        // At its size in hundredths of an inch: Mono's DrawImage(image, x, y) ignores
                        // the resolution.
                        e.Graphics.DrawImage(bitmap, pageSettings.Margins.Left, pageSettings.Margins.Top, bitmap.Width * 100 / res, bitmap.Height * 100 / res);
                    }
                }
                // Another page is requested only while items remain; a missing file still uses up
                // its page, which prints blank.
                if (_imagesPrinted < _items.Count)
                {
                    e.HasMorePages = true;
                    return;
                }
            }
            // The counter is reset so the next preview or print starts from the first item.
            _imagesPrinted = 0;
            e.HasMorePages = false;
        }
    }
}
