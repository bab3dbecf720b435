// Stand-in for a word processing engine's page layout: lays the blocks of a Word or RTF
// document out on A4 pages of a PDF, one font for all text, words wrapped at the margins,
// pictures at their size (scaled down to fit the page), a new page at each page break.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace DocumentLayout
{
	/// <summary>
	/// Lays out document blocks into PDF pages.
	/// </summary>
	public static class PageLayout
	{
		const double Margin = 56;
		static readonly object _fontLock = new object();

		/// <summary>
		/// Lays the blocks out starting on <paramref name="first"/> (or on a new page when null),
		/// adding pages to <paramref name="doc"/> as the content needs them.
		/// </summary>
		public static void LayOut(List<Block> blocks, PdfDocument doc, PdfPage first)
		{
			lock (_fontLock)
			{
				if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FailsafeFontResolver();
			}
			var font = new XFont("Arial", 11);
			// A page gets its graphics when something is drawn on it, so no empty content stream
			// is written for a page left blank.
			PdfPage page = first ?? doc.AddPage();
			XGraphics gfx = null, measure = XGraphics.CreateMeasureContext(new XSize(page.Width.Point, page.Height.Point), XGraphicsUnit.Point, XPageDirection.Downwards);
			double y = Margin, lineHeight = font.GetHeight();
			double width = page.Width.Point - 2 * Margin, bottom = page.Height.Point - Margin;
			Func<double, XGraphics> place = h =>
			{
				if (y + h > bottom)
				{
					gfx?.Dispose();
					gfx = null;
					page = doc.AddPage();
					y = Margin;
				}
				return gfx ?? (gfx = XGraphics.FromPdfPage(page));
			};

			foreach (Block b in blocks)
			{
				if (b.PageBreak) place(double.MaxValue);
				else if (b.Image != null)
				{
					XImage img = XImage.FromStream(new MemoryStream(b.Image));
					double w = b.Width > 0 ? b.Width : img.PointWidth, h = b.Height > 0 ? b.Height : img.PointHeight;
					double scale = Math.Min(1, Math.Min(width / w, (bottom - Margin) / h));
					place(h * scale).DrawImage(img, Margin, y, w * scale, h * scale);
					y += h * scale;
				}
				else
				{
					foreach (string line in Wrap(measure, b.Text.Replace("\t", "    "), font, width))
					{
						XGraphics g = place(lineHeight);
						if (line.Length > 0) g.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
						y += lineHeight;
					}
				}
			}
			gfx?.Dispose();
		}

		/// <summary>
		/// Breaks a paragraph into lines no wider than <paramref name="width"/>, at spaces and
		/// line breaks; an empty paragraph is one empty line.
		/// </summary>
		static IEnumerable<string> Wrap(XGraphics gfx, string text, XFont font, double width)
		{
			foreach (string part in text.Split('\n'))
			{
				string line = "";
				foreach (string word in part.Split(' '))
				{
					string next = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && gfx.MeasureString(next, font).Width > width)
					{
						yield return line;
						next = word;
					}
					line = next;
				}
				yield return line;
			}
		}
	}
}
