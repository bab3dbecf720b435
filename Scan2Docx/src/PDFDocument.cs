using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentLayout;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Scan2Docx
{
	/// <summary>
	/// A document put together page by page from scanned images and imported PDF, DOCX, DOC and
	/// RTF files, then saved as PDF, DOCX or DOC (by the file's extension) or printed. It is
	/// filled on a worker thread; its messages are shown on the owner's thread.
	/// </summary>
	public class PDFDocument : IDisposable
	{
		/// <summary>
		/// One entry of the document, kept for the DOCX and DOC output: a scanned image (Jpeg), a
		/// page of an imported PDF or a blank page (Page), or an imported Word/RTF file (File).
		/// </summary>
		class Part
		{
			public byte[] Jpeg;
			public int Width, Height;
			public float Dpi;
			public string Name;
			public PdfPage Page;
			public string File;
		}

		private readonly Control _owner;
		private readonly PdfDocument _pdf = new PdfDocument();
		private readonly List<Part> _parts = new List<Part>();
		/// <summary>The page made by AddPage while nothing has been put on it.</summary>
		private Part _blank;

		/// <summary>
		/// Creates an empty document whose messages are shown over <paramref name="owner"/>.
		/// </summary>
		public PDFDocument(Control owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Number of pages in the document.
		/// </summary>
		public int Pages
		{
			get { return _pdf.PageCount; }
		}

		/// <summary>
		/// Adds the image, JPEG-compressed with <paramref name="jpegQuality"/>, as a page of its own
		/// size at <paramref name="dpi"/>; a blank page left by AddPage takes it.
		/// </summary>
		/// <param name="file">The image's file; its name names the picture.</param>
		public void AddImage(Image image, string file, float dpi, long jpegQuality)
		{
			Part part = _blank ?? new Part();
			PdfPage page = part.Page ?? _pdf.AddPage();
			part.Page = null;
			part.Jpeg = Jpeg(image, jpegQuality);
			part.Width = image.Width;
			part.Height = image.Height;
			part.Dpi = dpi;
			part.Name = Path.GetFileName(file);
			page.Width = XUnit.FromPoint(image.Width * 72.0 / dpi);
			page.Height = XUnit.FromPoint(image.Height * 72.0 / dpi);
			using (XGraphics gfx = XGraphics.FromPdfPage(page))
			{
				gfx.DrawImage(XImage.FromStream(new MemoryStream(part.Jpeg)), 0, 0, page.Width.Point, page.Height.Point);
			}
			if (_blank == null) _parts.Add(part);
			_blank = null;
		}

		/// <summary>
		/// Appends the pages of a PDF file, or lays out the content of a DOCX, DOC or RTF file on
		/// new pages (starting on a blank page left by AddPage). A file that cannot be read is
		/// reported and left out.
		/// </summary>
		public void AddDocument(string file)
		{
			try
			{
				if (Path.GetExtension(file).ToLowerInvariant() == ".pdf")
				{
					using (PdfDocument src = PdfReader.Open(file, PdfDocumentOpenMode.Import))
					{
						foreach (PdfPage page in src.Pages) _parts.Add(new Part { Page = _pdf.AddPage(page) });
					}
				}
				else
				{
					PageLayout.LayOut(FlowReader.Read(file), _pdf, _blank?.Page);
					Part part = _blank ?? new Part();
					part.Page = null;
					part.File = file;
					if (_blank == null) _parts.Add(part);
				}
			}
			catch (Exception ex)
			{
				Util.Log.WriteException(ex);
				ShowMessage(LocalizationManager.GetString("PDFDocument_AddDocError"));
			}
			_blank = null;
		}

		/// <summary>
		/// Adds an empty page; the next image or Word/RTF document is put on it.
		/// </summary>
		public void AddPage()
		{
			_blank = new Part { Page = _pdf.AddPage() };
			_parts.Add(_blank);
		}

		/// <summary>
		/// Prints every page through <paramref name="document"/>, each scaled to fit its margins.
		/// </summary>
		public void Print(PrintDocument document)
		{
			int next = 0;
			document.PrintPage += (sender, e) =>
			{
				PdfPage page = _pdf.Pages[next++];
				float w = (float)page.MediaBox.Width, h = (float)page.MediaBox.Height;
				float scale = Math.Min(e.MarginBounds.Width / w, e.MarginBounds.Height / h);
				PageRenderer.Draw(page, e.Graphics, new RectangleF(e.MarginBounds.X, e.MarginBounds.Y, w * scale, h * scale));
				e.HasMorePages = next < _pdf.PageCount;
			};
			document.Print();
		}

		/// <summary>
		/// Writes the document in the format of the file's extension: .docx (Office Open XML),
		/// .doc (the Word format offered by the export dialog, written as rich text) or else PDF.
		/// A failure is reported.
		/// </summary>
		public void Save(string file)
		{
			try
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".docx") SaveDocx(file);
				else if (ext == ".doc") SaveDoc(file);
				else _pdf.Save(file);
			}
			catch (Exception ex)
			{
				Util.Log.WriteException(ex);
				ShowMessage(string.Format(LocalizationManager.GetString("PDFDocument_saveError"), file));
			}
		}

		/// <summary>
		/// Frees the PDF document.
		/// </summary>
		public void Dispose()
		{
			_pdf.Dispose();
		}

		private void ShowMessage(string text)
		{
			_owner.Invoke(new Action(() => MessageBox.Show(_owner, text)));
		}

		private static byte[] Jpeg(Image image, long quality)
		{
			var parameters = new EncoderParameters(1);
			parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
			var stream = new MemoryStream();
			image.Save(stream, ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg"), parameters);
			return stream.ToArray();
		}

		/// <summary>
		/// The part itself, or for a PDF or blank page an image part of that page drawn at 150 dpi.
		/// </summary>
		private static Part AsImage(Part part)
		{
			if (part.Page == null) return part;
			using (Bitmap bmp = PageRenderer.ToBitmap(part.Page, 150))
			{
				return new Part { Jpeg = Jpeg(bmp, 90), Width = bmp.Width, Height = bmp.Height, Dpi = 150, Name = "page.jpg" };
			}
		}

		/// <summary>
		/// Writes a DOCX with one section per image page (page of the image's size, no margins)
		/// and the content of imported documents (DOCX bodies copied, RTF merged as an altChunk).
		/// </summary>
		private void SaveDocx(string file)
		{
			using (WordprocessingDocument word = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
			{
				MainDocumentPart main = word.AddMainDocumentPart();
				var body = new W.Body();
				main.Document = new W.Document(body);
				W.SectionProperties section = null;
				uint id = 1;
				foreach (Part entry in _parts)
				{
					// The previous section ends with the last paragraph written for it.
					if (section != null) body.AppendChild(new W.Paragraph(new W.ParagraphProperties(section)));
					Part part = AsImage(entry);
					if (part.Jpeg != null)
					{
						ImagePart image = main.AddImagePart(ImagePartType.Jpeg);
						image.FeedData(new MemoryStream(part.Jpeg));
						body.AppendChild(Picture(main.GetIdOfPart(image), (long)(part.Width * 914400.0 / part.Dpi), (long)(part.Height * 914400.0 / part.Dpi), part.Name, id++));
						section = Section(part.Width * 1440 / part.Dpi, part.Height * 1440 / part.Dpi, 0);
						// The section break goes into the picture's own paragraph, so no empty
						// paragraph spills onto a page of its own.
						if (entry != _parts.Last())
						{
							body.LastChild.GetFirstChild<W.ParagraphProperties>().AppendChild(section);
							section = null;
						}
					}
					else if (Path.GetExtension(part.File).ToLowerInvariant() == ".docx")
					{
						using (WordprocessingDocument src = WordprocessingDocument.Open(part.File, false))
						{
							foreach (var element in src.MainDocumentPart.Document.Body.Elements().Where(e => !(e is W.SectionProperties)))
							{
								var copy = element.CloneNode(true);
								foreach (A.Blip blip in copy.Descendants<A.Blip>().Where(b => b.Embed != null))
								{
									var srcImage = (ImagePart)src.MainDocumentPart.GetPartById(blip.Embed.Value);
									ImagePart image = main.AddImagePart(srcImage.ContentType);
									using (Stream s = srcImage.GetStream()) image.FeedData(s);
									blip.Embed = main.GetIdOfPart(image);
								}
								body.AppendChild(copy);
							}
						}
						section = Section(11906, 16838, 1417);
					}
					else
					{
						AlternativeFormatImportPart chunk = main.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Rtf);
						using (FileStream s = File.OpenRead(part.File)) chunk.FeedData(s);
						body.AppendChild(new W.AltChunk { Id = main.GetIdOfPart(chunk) });
						section = Section(11906, 16838, 1417);
					}
				}
				body.AppendChild(section ?? Section(11906, 16838, 1417));
			}
		}

		/// <summary>
		/// A section of the given page size and margins, in twentieths of a point.
		/// </summary>
		private static W.SectionProperties Section(double width, double height, int margin)
		{
			return new W.SectionProperties(
				new W.PageSize { Width = (uint)width, Height = (uint)height },
				new W.PageMargin { Top = margin, Bottom = margin, Left = (uint)margin, Right = (uint)margin, Header = 0U, Footer = 0U, Gutter = 0U });
		}

		/// <summary>
		/// A paragraph holding the picture of relationship <paramref name="relId"/> inline, cx by
		/// cy EMU large.
		/// </summary>
		private static W.Paragraph Picture(string relId, long cx, long cy, string name, uint id)
		{
			var picture = new PIC.Picture(
				new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = name }, new PIC.NonVisualPictureDrawingProperties()),
				new PIC.BlipFill(new A.Blip { Embed = relId }, new A.Stretch(new A.FillRectangle())),
				new PIC.ShapeProperties(
					new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
					new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
			var inline = new DW.Inline(
				new DW.Extent { Cx = cx, Cy = cy },
				new DW.DocProperties { Id = id, Name = name },
				new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
			{ DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U };
			return new W.Paragraph(
				new W.ParagraphProperties(new W.SpacingBetweenLines { Before = "0", After = "0", Line = "240", LineRule = W.LineSpacingRuleValues.Auto }),
				new W.Run(new W.Drawing(inline)));
		}

		/// <summary>
		/// Writes the Word document of the export dialog's "MSWord (*.doc)" choice as rich text,
		/// which Word opens as a .doc: one section per image page (page of the image's size, no
		/// margins), the text and pictures of imported documents on A4.
		/// </summary>
		private void SaveDoc(string file)
		{
			var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs22 ");
			foreach (Part entry in _parts)
			{
				if (entry != _parts[0]) rtf.Append(@"\sect ");
				Part part = AsImage(entry);
				if (part.Jpeg != null)
				{
					rtf.AppendFormat(@"\sectd\pgwsxn{0}\pghsxn{1}\marglsxn0\margrsxn0\margtsxn0\margbsxn0\pard ", (int)(part.Width * 1440 / part.Dpi), (int)(part.Height * 1440 / part.Dpi));
					AppendPicture(rtf, part.Jpeg, part.Width * 72.0 / part.Dpi, part.Height * 72.0 / part.Dpi);
					continue;
				}
				rtf.Append(@"\sectd\pgwsxn11906\pghsxn16838\marglsxn1417\margrsxn1417\margtsxn1417\margbsxn1417\pard ");
				foreach (Block b in FlowReader.Read(part.File))
				{
					if (b.PageBreak) rtf.Append(@"\page ");
					else if (b.Image != null) AppendPicture(rtf, b.Image, b.Width, b.Height);
					else
					{
						foreach (char c in b.Text)
						{
							if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
							else if (c == '\t') rtf.Append(@"\tab ");
							else if (c == '\n') rtf.Append(@"\line ");
							else if (c > 127) rtf.Append(@"\u").Append((short)c).Append('?');
							else rtf.Append(c);
						}
						rtf.Append(@"\par ");
					}
				}
			}
			File.WriteAllText(file, rtf.Append('}').ToString(), Encoding.ASCII);
		}

		/// <summary>
		/// Appends a picture paragraph, width by height points large; JPEG and PNG data are kept,
		/// other image data is written as PNG.
		/// </summary>
		private static void AppendPicture(StringBuilder rtf, byte[] data, double width, double height)
		{
			using (Image image = Image.FromStream(new MemoryStream(data)))
			{
				string kind = data[0] == 0xFF && data[1] == 0xD8 ? "jpegblip" : "pngblip";
				if (kind == "pngblip" && data[0] != 0x89)
				{
					var png = new MemoryStream();
					image.Save(png, ImageFormat.Png);
					data = png.ToArray();
				}
				if (width <= 0) width = image.Width * 72.0 / image.HorizontalResolution;
				if (height <= 0) height = image.Height * 72.0 / image.VerticalResolution;
				rtf.AppendFormat(@"{{\pict\{0}\picw{1}\pich{2}\picwgoal{3}\pichgoal{4} ", kind, image.Width, image.Height, (int)(width * 20), (int)(height * 20));
			}
			foreach (byte b in data) rtf.Append(b.ToString("x2"));
			rtf.Append(@"}\par ");
		}
	}
}
