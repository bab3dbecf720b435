// Stand-in for a PDF rasterizer: draws a PDF page with System.Drawing for printing and for
// turning a page into a picture. It draws the page's images (JPEG, and 8-bit grey or RGB
// images) where the page's content stream places them, also inside form XObjects, on white,
// and the text of simple (one byte per character) fonts in one sans-serif face at its position
// and size; composite fonts, vector graphics and colours are not drawn.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace DocumentLayout
{
	/// <summary>
	/// Draws PDF pages.
	/// </summary>
	public static class PageRenderer
	{
		/// <summary>
		/// Draws <paramref name="page"/> stretched into <paramref name="bounds"/>.
		/// </summary>
		public static void Draw(PdfPage page, Graphics g, RectangleF bounds)
		{
			PdfRectangle box = page.MediaBox;
			float sx = bounds.Width / (float)box.Width, sy = bounds.Height / (float)box.Height;
			g.FillRectangle(Brushes.White, bounds);
			var ctm = new Matrix(sx, 0, 0, -sy, bounds.X - (float)box.X1 * sx, bounds.Bottom + (float)box.Y1 * sy);
			Draw(ContentReader.ReadContent(page), page.Resources, ctm, g);
		}

		/// <summary>
		/// Draws a page into a new white bitmap of the page's size at <paramref name="dpi"/>.
		/// </summary>
		public static Bitmap ToBitmap(PdfPage page, float dpi)
		{
			var bmp = new Bitmap((int)(page.MediaBox.Width * dpi / 72), (int)(page.MediaBox.Height * dpi / 72));
			bmp.SetResolution(dpi, dpi);
			using (Graphics g = Graphics.FromImage(bmp)) Draw(page, g, new RectangleF(0, 0, bmp.Width, bmp.Height));
			return bmp;
		}

		static void Draw(CSequence content, PdfDictionary resources, Matrix ctm, Graphics g)
		{
			var stack = new System.Collections.Generic.Stack<Matrix>();
			Matrix tm = new Matrix(), lm = new Matrix();
			float size = 12, leading = 0;
			bool simpleFont = true;
			foreach (CObject obj in content)
			{
				if (!(obj is COperator op)) continue;
				if (op.Name == "BT") { tm = new Matrix(); lm = new Matrix(); }
				else if (op.Name == "Tf")
				{
					size = Num(op.Operands[1]);
					PdfDictionary font = resources?.Elements.GetDictionary("/Font")?.Elements.GetDictionary(((CName)op.Operands[0]).Name);
					simpleFont = font?.Elements.GetName("/Subtype") != "/Type0";
				}
				else if (op.Name == "TL") leading = Num(op.Operands[0]);
				else if (op.Name == "Tm" || op.Name == "Td" || op.Name == "TD" || op.Name == "T*" || op.Name == "'" || op.Name == "\"")
				{
					if (op.Name == "Tm") lm = new Matrix(Num(op.Operands[0]), Num(op.Operands[1]), Num(op.Operands[2]), Num(op.Operands[3]), Num(op.Operands[4]), Num(op.Operands[5]));
					else if (op.Name == "Td" || op.Name == "TD") lm.Translate(Num(op.Operands[0]), Num(op.Operands[1]), MatrixOrder.Prepend);
					else lm.Translate(0, -leading, MatrixOrder.Prepend);
					if (op.Name == "TD") leading = -Num(op.Operands[1]);
					tm = lm.Clone();
				}
				if (op.Name == "Tj" || op.Name == "TJ" || op.Name == "'" || op.Name == "\"")
				{
					CObject last = op.Operands[op.Operands.Count - 1];
					string text = last is CArray array ? string.Concat(array.OfType<CString>().Select(c => c.Value)) : ((CString)last).Value;
					if (simpleFont) ShowText(g, text, size, tm, ctm);
				}
				else if (op.Name == "q") stack.Push(ctm.Clone());
				else if (op.Name == "Q" && stack.Count > 0) ctm = stack.Pop();
				else if (op.Name == "cm")
				{
					ctm.Multiply(new Matrix(Num(op.Operands[0]), Num(op.Operands[1]), Num(op.Operands[2]), Num(op.Operands[3]), Num(op.Operands[4]), Num(op.Operands[5])), MatrixOrder.Prepend);
				}
				else if (op.Name == "Do")
				{
					PdfDictionary xobj = resources?.Elements.GetDictionary("/XObject")?.Elements.GetDictionary(((CName)op.Operands[0]).Name);
					if (xobj == null) continue;
					if (xobj.Elements.GetName("/Subtype") == "/Image")
					{
						using (Image img = Decode(xobj))
						{
							if (img == null) continue;
							var pts = new[] { new PointF(0, 1), new PointF(1, 1), new PointF(0, 0) };
							ctm.TransformPoints(pts);
							// Mono's printing scales a parallelogram destination wrongly, so an
							// upright image is drawn into its rectangle.
							if (Math.Abs(pts[0].Y - pts[1].Y) < 0.01f && Math.Abs(pts[0].X - pts[2].X) < 0.01f) g.DrawImage(img, new RectangleF(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[2].Y - pts[0].Y));
							else g.DrawImage(img, pts);
						}
					}
					else if (xobj.Elements.GetName("/Subtype") == "/Form")
					{
						Matrix inner = ctm.Clone();
						PdfArray m = xobj.Elements.GetArray("/Matrix");
						if (m != null)
						{
							inner.Multiply(new Matrix((float)m.Elements.GetReal(0), (float)m.Elements.GetReal(1), (float)m.Elements.GetReal(2), (float)m.Elements.GetReal(3), (float)m.Elements.GetReal(4), (float)m.Elements.GetReal(5)), MatrixOrder.Prepend);
						}
						Draw(ContentReader.ReadContent(xobj.Stream.UnfilteredValue), xobj.Elements.GetDictionary("/Resources") ?? resources, inner, g);
					}
				}
			}
		}

		/// <summary>
		/// Draws text with its baseline at the text matrix's origin and moves the text matrix on
		/// by the drawn width.
		/// </summary>
		static void ShowText(Graphics g, string text, float size, Matrix tm, Matrix ctm)
		{
			text = Encoding.GetEncoding(1252).GetString(text.Select(c => (byte)c).ToArray());
			Matrix m = tm.Clone();
			m.Multiply(ctm, MatrixOrder.Append);
			float[] e = m.Elements;
			float scale = (float)Math.Sqrt(Math.Abs(e[0] * e[3] - e[1] * e[2]));
			if (scale * size < 0.5f) return;
			using (var font = new Font(FontFamily.GenericSansSerif, size * scale, GraphicsUnit.World))
			{
				float ascent = size * scale * font.FontFamily.GetCellAscent(FontStyle.Regular) / font.FontFamily.GetEmHeight(FontStyle.Regular);
				var format = StringFormat.GenericTypographic;
				// Drawn as a path: Mono's printing puts DrawString text at the wrong place.
				using (var path = new GraphicsPath())
				{
					path.AddString(text, font.FontFamily, (int)FontStyle.Regular, size * scale, new PointF(e[4], e[5] - ascent), format);
					g.FillPath(Brushes.Black, path);
				}
				tm.Translate(g.MeasureString(text, font, PointF.Empty, format).Width / scale, 0, MatrixOrder.Prepend);
			}
		}

		static float Num(CObject o)
		{
			return o is CInteger i ? i.Value : (float)((CReal)o).Value;
		}

		/// <summary>
		/// Decodes a JPEG image, or an 8-bit grey or RGB one; null for any other kind.
		/// </summary>
		static Image Decode(PdfDictionary xobj)
		{
			string filter = xobj.Elements.GetName("/Filter");
			if (filter == "/DCTDecode") return Image.FromStream(new MemoryStream(xobj.Stream.Value));
			int w = xobj.Elements.GetInteger("/Width"), h = xobj.Elements.GetInteger("/Height");
			string cs = xobj.Elements.GetName("/ColorSpace");
			int n = cs == "/DeviceRGB" ? 3 : cs == "/DeviceGray" ? 1 : 0;
			if (n == 0 || xobj.Elements.GetInteger("/BitsPerComponent") != 8) return null;
			byte[] src = xobj.Stream.UnfilteredValue;
			var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			var row = new byte[data.Stride];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int s = (y * w + x) * n;
					row[x * 3 + 2] = src[s];
					row[x * 3 + 1] = src[s + n / 3];
					row[x * 3] = src[s + 2 * (n / 3)];
				}
				Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
			}
			bmp.UnlockBits(data);
			return bmp;
		}
	}
}
