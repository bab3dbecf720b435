/*
 * Prints scanned items either straight from image files or through a merged PDF. One PrintDocument
 * is shared by the page setup, preview and print dialogs, so margins or paper chosen in one carry
 * over to the others. Plain image sets are drawn page by page in the PrintPage handler, which
 * walks the item list with a counter kept between pages. If any item is a PDF, RTF, DOCX or DOC
 * file, the items are first merged into a PDFDocument on a worker thread behind a modal progress
 * window, and that document is then printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;
using VerticalImageStrip2;

namespace Scan2Docx
{
    class Printer
    {
        /// <summary>
        /// All four dialogs below are bound to the document in the constructors, so any of them can
        /// drive the same pages.
        /// </summary>
        PrintDialog _printDialog1 = new PrintDialog();
        PrintPreviewDialog _printPreview1 = new PrintPreviewDialog();
        PageSetupDialog _pageSetupDialog = new PageSetupDialog();
        PrintDocument _printDocument1 = new PrintDocument();

        /// <summary>
        /// Index of the next item to draw; it persists across PrintPage calls and is reset to zero
        /// after the last page, so a later preview or print starts again at the first item.
        /// </summary>
        int _imagesPrinted;
        ItemCollection _items;
        List<ImageItem> _itemList;
        string _tempPath;

        /// <summary>
        /// Keeps the live collection, which is converted to an image list each time it is read, so
        /// items added later are still printed.
        /// </summary>
        public Printer(ItemCollection items, string tempPath)
        {
            _items = items;
            _tempPath = tempPath;
            _printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDocument1_PrintPage);
            _pageSetupDialog.Document = _printDocument1;
            _printPreview1.Document = _printDocument1;
            _printDialog1.Document = _printDocument1;
            _printPreview1.UseAntiAlias = true;
            // Margins are in hundredths of an inch, so this leaves 0.05 inch on each side until
            // PrintPage zeroes them.
            _printDocument1.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(5, 5, 5, 5);
        }
        public Printer(List<ImageItem> items, string tempPath)
        {
            // ToList makes a copy, so later changes to the caller's list do not reach this
            // printer; OfType also drops null entries.
            _itemList = items.OfType<ImageItem>().ToList();
            _tempPath = tempPath;
            _printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDocument1_PrintPage);
            _pageSetupDialog.Document = _printDocument1;
            _printPreview1.Document = _printDocument1;
            _printDialog1.Document = _printDocument1;
            _printPreview1.UseAntiAlias = true;
            _printDocument1.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(5, 5, 5, 5);
        }


        public PageSettings PageSettings
        {
            get { return _printDocument1.DefaultPageSettings; }
            set { _printDocument1.DefaultPageSettings = value; }
        }

        public void ShowPageSetup()
        {
            // Settings are taken over only on OK; a canceled dialog leaves the current ones in
            // place.
            if (_pageSetupDialog.ShowDialog() == DialogResult.OK)
                _printDocument1.DefaultPageSettings = _pageSetupDialog.PageSettings;
        }

        public void ShowPrintPreview()
        {
            _printPreview1.ShowDialog();
        }


        public void Print(Control ctrl, float ScannerDPI)
        {
            List<ImageItem> imageItems;
            // A list given to the constructor wins over the collection, because only one of the
            // two fields is set.
            if (_itemList != null)
                imageItems = _itemList;
            else
                imageItems = _items.OfType<ImageItem>().ToList();



            // One PDF, RTF, DOCX or DOC item sends the whole set through the merged PDF path;
            // otherwise each image is printed directly.
            if (imageItems.Any(item => item.Extension == ".pdf" || item.Extension == ".rtf" || item.Extension == ".docx" || item.Extension == ".doc"))
            {
                try
                {
                    using (PDFDocument doc = new PDFDocument(ctrl))
                    {
                        if (!CreatePrintDocument(imageItems, doc, ctrl, ScannerDPI))
                            return;

                        PrintDocument docToPrint = new PrintDocument();
                        // A separate dialog and document are used for the PDF path; the range
                        // covers every page of the merged PDF, and AllowSomePages is off so the
                        // user cannot narrow it.
                        PrintDialog pdfPrintDialog = new PrintDialog
                        {
                            Document = docToPrint,
                            AllowSomePages = false,
                            AllowPrintToFile = false,
                            PrinterSettings = { FromPage = 1, ToPage = doc.Pages }
                        };

                        DialogResult result = pdfPrintDialog.ShowDialog();

                        if (result == DialogResult.OK)
                            doc.Print(docToPrint);
                    }
                }
                catch (OutOfMemoryException)
                {
                    // An OutOfMemoryException, whether thrown while building or while printing the
                    // PDF, ends the call with a message instead of escaping.
                    MessageBox.Show(ICScannerApplication._outOfMemoryInfo);
                    return;
                }
            }
            else
            {
                // Print raises PrintPage once per page until the handler sets HasMorePages to
                // false.
                if (_printDialog1.ShowDialog() == DialogResult.OK)
                    _printDocument1.Print();
            }
        }

        /// <summary>
        /// Fills the PDF on a worker thread while the progress window blocks modally; ShowDialog
        /// returns only after the worker closes the window, so the document is complete before
        /// printing. Returns false when the user canceled; an image that fails to load is thrown
        /// again here, on the caller's thread.
        /// </summary>
        private bool CreatePrintDocument(List<ImageItem> imageItems, PDFDocument doc, Control ctrl, float ScannerDPI)
        {
            int count = 0;
            Exception error = null;
            ProgressWindow win = new ProgressWindow(imageItems.Count);
            win.TopLevel = true;

            List<string> imageExtensions = new List<string> { ".jpg", ".jpeg", ".png", ".bmp" };
            new Thread(() =>
            {
                // Missing files are skipped; count indexes the list of the files found.
                imageItems = imageItems.Where(i => File.Exists(i.Filename)).ToList();
                imageItems.ForEach(item =>
                {
                    // After a cancel or a failure the remaining items are passed over.
                    if (win.isCanceled || error != null)
                        return;
                    ctrl.Invoke(new Action(() =>
                    {
                        win.Info = item.Name;
                    }));
                    int imageType = imageExtensions.FindIndex(ext => ext == item.Extension);

                    if (imageType >= 0)
                    {
                        try
                        {
                            using (Bitmap image = new Bitmap(item.Filename))
                            {
                                doc.AddImage(image, item.Filename, ScannerDPI, 50L);
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                            // This return only leaves the current item; the check above then skips
                            // every later one.
                            return;
                        }
                    }
                    else
                    {
                        doc.AddDocument(item.Filename);
                    }

                    // A new page follows every item except the last and any item whose successor
                    // is a PDF. For example, with a.jpg, b.pdf, c.jpg there is no page after
                    // a.jpg, one after b.pdf, and none after c.jpg.
                    if (count + 1 < imageItems.Count && imageItems[count + 1].Extension != ".pdf")
                    {
                        doc.AddPage();
                    }
                    count++;

                    // Invoke runs synchronously on the UI thread, so the window shows the count as
                    // it stands after this item.
                    ctrl.Invoke(new Action(() =>
                    {
                        win.Value = count;
                    }));
                    // Cancel closes the window; the remaining items are not added.
                    if (win.isCanceled)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            win.Close();
                        }));

                    }
                });
                // Closing the window here ends the modal ShowDialog below, which hands control
                // back to the caller.
                ctrl.Invoke(new Action(() =>
                {
                    win.Close();
                }));
            }).Start();

            win.ShowDialog(ctrl);
            win.Dispose();
            if (error != null)
                throw error;
            return !win.isCanceled;
        }


        void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            List<ImageItem> items;
            // The list is rebuilt on every page, so with the collection constructor the order and
            // count follow the collection's current state.
            if (_itemList != null)
                items = _itemList;
            else
                items = _items.OfType<ImageItem>().ToList();

            if (_imagesPrinted < items.Count)
            {
                ImageItem imgItem = items[_imagesPrinted++];
                // The image is read from the temp folder as name plus extension, not from the
                // item's Filename.
                string fileName = Path.Combine(_tempPath, imgItem.Name + imgItem.Extension);
                if (System.IO.File.Exists(fileName))
                {
                    using (Bitmap image = new Bitmap(fileName))
                    {
                        PageSettings pageSettings = _printDocument1.DefaultPageSettings;
                        // pageSettings refers to the document's default settings, so the margins
                        // are zero when the usable area is measured.
                        _printDocument1.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
                        int availableWidth = pageSettings.PaperSize.Width - (pageSettings.Margins.Right + pageSettings.Margins.Left);
                        int availableHeight = pageSettings.PaperSize.Height - (pageSettings.Margins.Bottom + pageSettings.Margins.Top);

                        float imageWidth = (image.Width / image.HorizontalResolution) * 100;
                        float imageHeight = (image.Height / image.VerticalResolution) * 100;

                        float resolution = image.HorizontalResolution;

                        if (imageWidth > availableWidth || imageHeight > availableHeight)
                        {
                            // This is the DPI at which the image just fits. A 1700 by 2200 pixel
                            // image at 100 DPI on 850 by 1100 paper gives max(200, 200) = 200, so
                            // it is drawn at 850 by 1100 hundredths.
                            resolution = Math.Max((image.Width / (float)availableWidth) * 100, (image.Height / (float)availableHeight) * 100);
                        }

                        image.SetResolution(resolution, resolution);

                        // At its size in hundredths of an inch: Mono's DrawImage(image, x, y) ignores
                        // the resolution.
                        e.Graphics.DrawImage(image, pageSettings.Margins.Left, pageSettings.Margins.Top, image.Width * 100 / resolution, image.Height * 100 / resolution);
                    }
                }

                // More pages are requested while items remain; after the last one the counter goes
                // back to zero.
                if (_imagesPrinted < items.Count)
                    e.HasMorePages = true;
                else
                {
                    _imagesPrinted = 0;
                    e.HasMorePages = false;
                }
            }
            else
            {
                // With no items left, for example an empty list, the page stays blank and printing
                // stops.
                _imagesPrinted = 0;
                e.HasMorePages = false;
            }
        }

    }
}
