// Stand-in for a word processing engine's document import: reads the text paragraphs, pictures
// and page breaks of a DOCX or RTF file (a .doc file is read when it holds RTF). Formatting,
// tables and fields are not kept; a binary Word 97 .doc is not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace DocumentLayout
{
	/// <summary>
	/// One piece of a document's flow: a text paragraph, a picture or a page break.
	/// </summary>
	public class Block
	{
		/// <summary>Paragraph text, or null for a picture or a page break.</summary>
		public string Text;
		/// <summary>Picture file data (JPEG, PNG, ...), or null.</summary>
		public byte[] Image;
		/// <summary>Picture size in points.</summary>
		public double Width, Height;
		/// <summary>True for a page break.</summary>
		public bool PageBreak;
	}

	/// <summary>
	/// Reads a document file into blocks.
	/// </summary>
	public static class FlowReader
	{
		/// <summary>
		/// Reads a .docx, .rtf or RTF .doc file into its blocks.
		/// </summary>
		public static List<Block> Read(string file)
		{
			if (Path.GetExtension(file).ToLowerInvariant() == ".docx") return ReadDocx(file);
			string text = File.ReadAllText(file, Encoding.GetEncoding(1252));
			if (!text.StartsWith(@"{\rtf")) throw new NotSupportedException("Not an RTF document: " + file);
			return ReadRtf(text);
		}

		static List<Block> ReadDocx(string file)
		{
			var blocks = new List<Block>();
			using (var doc = WordprocessingDocument.Open(file, false))
			{
				MainDocumentPart main = doc.MainDocumentPart;
				foreach (var element in main.Document.Body.Descendants().Where(e => e is W.Paragraph || e is W.AltChunk))
				{
					// An altChunk holding RTF is read in its place.
					if (element is W.AltChunk chunk)
					{
						var part = main.GetPartById(chunk.Id.Value);
						if (part.ContentType.Contains("rtf")) using (var r = new StreamReader(part.GetStream(), Encoding.GetEncoding(1252))) blocks.AddRange(ReadRtf(r.ReadToEnd()));
						continue;
					}
					var p = (W.Paragraph)element;
					var text = new StringBuilder();
					foreach (var e in p.Descendants())
					{
						if (e is W.Text t) text.Append(t.Text);
						else if (e is W.TabChar) text.Append('\t');
						else if (e is W.Break br && br.Type != null && br.Type.Value == W.BreakValues.Page)
						{
							blocks.Add(new Block { Text = text.ToString() });
							blocks.Add(new Block { PageBreak = true });
							text.Clear();
						}
						else if (e is A.Blip blip && blip.Embed != null)
						{
							var part = (ImagePart)main.GetPartById(blip.Embed.Value);
							var extent = blip.Ancestors<W.Drawing>().First().Descendants<WP.Extent>().FirstOrDefault();
							var data = new MemoryStream();
							using (Stream s = part.GetStream()) s.CopyTo(data);
							blocks.Add(new Block { Image = data.ToArray(), Width = extent.Cx.Value / 12700.0, Height = extent.Cy.Value / 12700.0 });
						}
					}
					blocks.Add(new Block { Text = text.ToString() });
					if (p.ParagraphProperties?.SectionProperties != null) blocks.Add(new Block { PageBreak = true });
				}
			}
			return blocks;
		}

		/// <summary>
		/// Reads the text, \par, \line, \tab, \page, \sect and \pict (hex data, \picwgoal,
		/// \pichgoal) of RTF; groups starting with \* and the font, colour, style and info tables
		/// are skipped.
		/// </summary>
		static List<Block> ReadRtf(string rtf)
		{
			var blocks = new List<Block>();
			var text = new StringBuilder();
			var skip = new Stack<bool>();
			bool skipping = false, inPict = false;
			int pictDepth = 0, ucSkip = 0;
			StringBuilder hex = null;
			double picW = 0, picH = 0;
			string[] skipped = { "fonttbl", "colortbl", "stylesheet", "info", "header", "footer", "listtable", "listoverridetable", "nonshppict" };
			Action endPar = () => { blocks.Add(new Block { Text = text.ToString() }); text.Clear(); };

			for (int i = 0; i < rtf.Length; i++)
			{
				char c = rtf[i];
				if (c == '{') { skip.Push(skipping); continue; }
				if (c == '}')
				{
					if (inPict && skip.Count == pictDepth)
					{
						inPict = false;
						blocks.Add(new Block { Image = FromHex(hex.ToString()), Width = picW, Height = picH });
					}
					skipping = skip.Count > 0 && skip.Pop();
					continue;
				}
				if (c == '\\')
				{
					char n = rtf[++i];
					if (n == '\'' && !skipping)
					{
						if (ucSkip > 0) ucSkip--;
						else text.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(rtf.Substring(i + 1, 2), 16) }));
						i += 2;
						continue;
					}
					// Word writes a picture as {\*\shppict{\pict..}}{\nonshppict{..}}: the first is read.
					if (n == '*') { skipping = string.CompareOrdinal(rtf, i + 1, @"\shppict", 0, 8) != 0; continue; }
					if (!char.IsLetter(n))
					{
						if (!skipping && (n == '\\' || n == '{' || n == '}')) text.Append(n);
						continue;
					}
					int start = i;
					while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
					string word = rtf.Substring(start, i - start);
					int numStart = i;
					if (i < rtf.Length && rtf[i] == '-') i++;
					while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
					int.TryParse(rtf.Substring(numStart, i - numStart), out int arg);
					if (i >= rtf.Length || rtf[i] != ' ') i--;
					if (skipped.Contains(word)) skipping = true;
					if (skipping) continue;
					switch (word)
					{
						case "par": endPar(); break;
						case "line": text.Append('\n'); break;
						case "tab": text.Append('\t'); break;
						case "page": case "sect": endPar(); blocks.Add(new Block { PageBreak = true }); break;
						case "u": text.Append((char)(arg < 0 ? arg + 65536 : arg)); ucSkip = 1; break;
						case "pict": inPict = true; pictDepth = skip.Count; hex = new StringBuilder(); picW = picH = 0; break;
						case "picwgoal": picW = arg / 20.0; break;
						case "pichgoal": picH = arg / 20.0; break;
					}
					continue;
				}
				if (c == '\r' || c == '\n' || skipping) continue;
				if (inPict) hex.Append(c);
				else if (ucSkip > 0) ucSkip--;
				else text.Append(c);
			}
			if (text.Length > 0) endPar();
			return blocks;
		}

		static byte[] FromHex(string hex)
		{
			hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
			var data = new byte[hex.Length / 2];
			for (int i = 0; i < data.Length; i++) data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
			return data;
		}
	}
}
