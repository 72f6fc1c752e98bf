// Replacement for iText 7 (not served here): the members the program calls to write a PDF and to
// put a watermark on its pages, handed on to PDFsharp. PDFsharp needs a font resolver on Linux:
// every font is taken from the DejaVu Sans files in /usr/share/fonts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText.IO.Font
{
	public class FontProgram
	{
		internal FontProgram(string name) { Name = name; }
		internal string Name { get; }
	}

	public static class FontProgramFactory
	{
		/// <summary>
		/// Only the name is kept in this stub, while iText loads the font program when it is
		/// created.
		/// </summary>
		public static FontProgram CreateFont(string fontProgram) => new FontProgram(fontProgram);
	}
}

namespace iText.Kernel.Font
{
	public class PdfFont
	{
		internal PdfFont(string name) { Name = name; }
		internal string Name { get; }
	}

	public static class PdfFontFactory
	{
		public static PdfFont CreateFont(iText.IO.Font.FontProgram fontProgram) => new PdfFont(fontProgram.Name);
	}

	class SystemFontResolver : IFontResolver
	{
		internal static void Register()
		{
			if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new SystemFontResolver();
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");

		public byte[] GetFont(string faceName)
		{
			string file = Directory.EnumerateFiles("/usr/share/fonts", faceName + ".ttf", SearchOption.AllDirectories).FirstOrDefault()
				?? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).First();
			return File.ReadAllBytes(file);
		}
	}
}

namespace iText.Kernel.Colors
{
	public class Color
	{
		internal Color(XColor color) { Value = color; }
		internal XColor Value { get; }
	}

	public static class ColorConstants
	{
		public static readonly Color RED = new Color(XColor.FromArgb(255, 0, 0));
	}
}

namespace iText.Kernel.Geom
{
	public class Rectangle
	{
		/// <summary>
		/// Width and height are dropped in this stub, while iText keeps them as the rectangle's
		/// size.
		/// </summary>
		public Rectangle(float width, float height) { }
	}

	public class PageSize : Rectangle
	{
		public PageSize(float width, float height) : base(width, height) { }
		public static readonly PageSize A4 = new PageSize(595, 842);
	}
}

namespace iText.Kernel.Pdf
{
	public class PdfReader
	{
		public PdfReader(string fileName) { FileName = fileName; }
		internal string FileName { get; }
	}

	public class PdfWriter
	{
		public PdfWriter(string fileName) { FileName = fileName; }
		internal string FileName { get; }
	}

	public class PdfResources { }

	public class PdfStream { }

	public class PdfPage
	{
		internal PdfPage(PdfSharp.Pdf.PdfPage page) { Page = page; }
		internal PdfSharp.Pdf.PdfPage Page { get; }
		/// <summary>
		/// This stub returns a stream that is not attached to the page, while iText adds a new
		/// content stream ahead of the page's existing ones.
		/// </summary>
		public PdfStream NewContentStreamBefore() => new PdfStream();
	}

	public class PdfDocument
	{
		readonly PdfWriter writer;
		internal readonly PdfSharp.Pdf.PdfDocument Document;
		internal readonly List<XGraphics> Graphics = new List<XGraphics>();

		public PdfDocument(PdfWriter writer)
		{
			iText.Kernel.Font.SystemFontResolver.Register();
			this.writer = writer;
			Document = new PdfSharp.Pdf.PdfDocument();
		}

		public PdfDocument(PdfReader reader, PdfWriter writer)
		{
			iText.Kernel.Font.SystemFontResolver.Register();
			this.writer = writer;
			Document = PdfSharp.Pdf.IO.PdfReader.Open(reader.FileName, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify);
		}

		public int GetNumberOfPages() => Document.PageCount;
		public PdfPage GetPage(int pageNumber) => new PdfPage(Document.Pages[pageNumber - 1]);
		public PdfPage GetFirstPage() => GetPage(1);
		public iText.Kernel.Geom.PageSize GetDefaultPageSize() => iText.Kernel.Geom.PageSize.A4;

		public void Close()
		{
			foreach (XGraphics graphics in Graphics) graphics.Dispose();
			// This stub gives an empty document a blank page, while iText throws when a document
			// with no pages is closed.
			if (Document.PageCount == 0) Document.AddPage();
			Document.Save(writer.FileName);
		}
	}
}

namespace iText.Kernel.Pdf.Extgstate
{
	public class PdfExtGState
	{
		internal double FillOpacity = 1;
		public PdfExtGState SetFillOpacity(float fillOpacity) { FillOpacity = fillOpacity; return this; }
	}
}

namespace iText.Kernel.Pdf.Canvas
{
	using iText.Kernel.Pdf;

	public class PdfCanvas
	{
		readonly Stack<(XGraphicsState, XColor, double)> states = new Stack<(XGraphicsState, XColor, double)>();
		internal readonly XGraphics Graphics;
		internal readonly double PageHeight;
		internal XColor FillColor = XColors.Black;
		internal double FillOpacity = 1;

		/// <summary>
		/// The body is empty in this stub, so Graphics stays null and drawing through this canvas
		/// throws, while iText draws into the given content stream.
		/// </summary>
		public PdfCanvas(PdfStream contentStream, PdfResources resources, PdfDocument document) { }

		public PdfCanvas(PdfPage page)
		{
			Graphics = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append);
			PageHeight = page.Page.Height.Point;
		}

		public PdfCanvas SetFillColor(iText.Kernel.Colors.Color color) { FillColor = color.Value; return this; }
		public PdfCanvas SetExtGState(iText.Kernel.Pdf.Extgstate.PdfExtGState state) { FillOpacity = state.FillOpacity; return this; }
		public PdfCanvas SaveState() { states.Push((Graphics.Save(), FillColor, FillOpacity)); return this; }

		public PdfCanvas RestoreState()
		{
			var state = states.Pop();
			Graphics.Restore(state.Item1);
			FillColor = state.Item2;
			FillOpacity = state.Item3;
			return this;
		}
	}
}

namespace iText.Layout.Properties
{
	public enum TextAlignment { CENTER }
	public enum VerticalAlignment { TOP }
}

namespace iText.Layout.Element
{
	public interface IBlockElement { }

	public class Paragraph : IBlockElement
	{
		public Paragraph(string text) { Text = text ?? ""; }
		internal string Text { get; }
		internal iText.Kernel.Font.PdfFont Font { get; private set; }
		internal float FontSize { get; private set; } = 12;
		public Paragraph SetFont(iText.Kernel.Font.PdfFont font) { Font = font; return this; }
		public Paragraph SetFontSize(float fontSize) { FontSize = fontSize; return this; }
	}
}

namespace iText.Layout
{
	using iText.Kernel.Pdf;
	using iText.Kernel.Pdf.Canvas;
	using iText.Layout.Element;
	using iText.Layout.Properties;

	public class Canvas
	{
		readonly PdfCanvas canvas;

		public Canvas(PdfCanvas pdfCanvas, PdfDocument pdfDocument, iText.Kernel.Geom.Rectangle rootArea) { canvas = pdfCanvas; }

		/// <summary>
		/// This stub ignores pageNumber, both alignments and radAngle and always draws unrotated
		/// text top-centred on x, while iText applies them.
		/// </summary>
		public Canvas ShowTextAligned(Paragraph p, float x, float y, int pageNumber, TextAlignment textAlign, VerticalAlignment vertAlign, float radAngle)
		{
			var font = new XFont(p.Font?.Name ?? "Helvetica", p.FontSize);
			var brush = new XSolidBrush(XColor.FromArgb((int)(canvas.FillOpacity * 255), canvas.FillColor));
			canvas.Graphics.DrawString(p.Text, font, brush, new XPoint(x, canvas.PageHeight - y), XStringFormats.TopCenter);
			return this;
		}
	}

	// Lays its paragraphs out one after another on A4 pages, 36 points from the edges.
	public class Document
	{
		readonly PdfDocument document;
		readonly List<Paragraph> paragraphs = new List<Paragraph>();

		public Document(PdfDocument pdfDoc) { document = pdfDoc; }

		/// <summary>
		/// This stub accepts only Paragraph, and any other block element fails the cast, while
		/// iText lays out any block element.
		/// </summary>
		public Document Add(IBlockElement element) { paragraphs.Add((Paragraph)element); return this; }

		public void Close()
		{
			const double margin = 36;
			XGraphics graphics = null;
			double y = 0, bottom = 0;
			foreach (Paragraph p in paragraphs)
			{
				var font = new XFont(p.Font?.Name ?? "Helvetica", p.FontSize);
				double lineHeight = p.FontSize * 1.2;
				foreach (string line in Wrap(p.Text, font, () => graphics ?? XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards), 595 - 2 * margin))
				{
					if (graphics == null || y + lineHeight > bottom)
					{
						PdfSharp.Pdf.PdfPage page = document.Document.AddPage();
						graphics = XGraphics.FromPdfPage(page);
						document.Graphics.Add(graphics);
						y = margin;
						bottom = page.Height.Point - margin;
					}
					graphics.DrawString(line, font, XBrushes.Black, new XPoint(margin, y), XStringFormats.TopLeft);
					y += lineHeight;
				}
				y += lineHeight / 2;
			}
			document.Close();
		}

		static IEnumerable<string> Wrap(string text, XFont font, Func<XGraphics> measure, double width)
		{
			foreach (string paragraphLine in text.Replace("\r", "").Split('\n'))
			{
				string line = "";
				foreach (string word in paragraphLine.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (measure().MeasureString(candidate, font).Width <= width)
					{
						line = candidate;
						continue;
					}
					if (line.Length > 0)
					{
						yield return line;
					}
					line = word;
					// A word longer than the line is broken across lines.
					while (measure().MeasureString(line, font).Width > width)
					{
						int length = 1;
						while (length < line.Length - 1 && measure().MeasureString(line.Substring(0, length + 1), font).Width <= width)
						{
							length++;
						}
						yield return line.Substring(0, length);
						line = line.Substring(length);
					}
				}
				yield return line;
			}
		}
	}
}
