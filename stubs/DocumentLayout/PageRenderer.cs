// Stand-in for a PDF rasterizer: draws a PDF page with System.Drawing for printing and for
// turning a page into a picture. It draws the page's images (JPEG, and 8-bit grey or RGB
// images) where the page's content stream places them, also inside form XObjects, on white;
// text and vector graphics are not drawn.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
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
			foreach (CObject obj in content)
			{
				if (!(obj is COperator op)) continue;
				if (op.Name == "q") stack.Push(ctm.Clone());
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
							g.DrawImage(img, pts);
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
