// Stand-in for the Paroxe PDF Renderer asset, not the asset itself: documents, page sizes and page renders,
// handed on to PDFtoImage (pdfium and SkiaSharp). Pages are rendered on worker threads, so every call into
// PDFtoImage goes through one lock.
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PDFtoImage;
using SkiaSharp;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
	public class PDFDocument
	{
		internal static readonly object pdfium = new object();
		internal readonly byte[] bytes;
		readonly SizeF[] sizes;

		/// <summary>
		/// A file that pdfium can't read gives a document that is not valid.
		/// </summary>
		public PDFDocument(string path)
		{
			bytes = File.ReadAllBytes(path);
			lock (pdfium)
			{
				try
				{
					sizes = Conversion.GetPageSizes(bytes).ToArray();
				}
				catch (PDFtoImage.Exceptions.PdfException)
				{
				}
			}
		}

		public bool IsValid { get { return sizes != null; } }
		public int GetPageCount() { return sizes.Length; }
		public PDFPage GetPage(int index) { return new PDFPage(this, index); }

		/// <summary>
		/// In points.
		/// </summary>
		public float GetPageWidth(int index) { return sizes[index].Width; }
		public float GetPageHeight(int index) { return sizes[index].Height; }

		public static PDFPromise<PDFDocument> LoadDocumentFromUrlAsync(string path)
		{
			return new PDFPromise<PDFDocument>(Task.Run(() => new PDFDocument(path)));
		}
	}

	public class PDFPromise<T>
	{
		readonly Task<T> task;

		public PDFPromise(Task<T> task) { this.task = task; }

		public bool HasFinished { get { return task.IsCompleted; } }
		public T Result { get { return task.Result; } }
	}

	public class PDFPage
	{
		internal readonly PDFDocument document;
		internal readonly int index;

		public PDFPage(PDFDocument document, int index)
		{
			this.document = document;
			this.index = index;
		}
	}

	public class PDFRenderer
	{
		public class RenderSettings
		{
		}

		public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
		{
			Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			RenderPageToExistingTexture(page, texture, null, null, RenderPageToByteArray(page, width, height, null, null));
			return texture;
		}

		/// <summary>
		/// The page stretched to width x height, as RGBA bytes.
		/// </summary>
		public byte[] RenderPageToByteArray(PDFPage page, int width, int height, object callback, RenderSettings settings)
		{
			lock (PDFDocument.pdfium)
			{
				using (SKBitmap bitmap = Conversion.ToImage(page.document.bytes, page.index, null, new RenderOptions(Width: width, Height: height)))
				using (SKBitmap rgba = bitmap.Copy(SKColorType.Rgba8888))
					return rgba.Bytes;
			}
		}

		public void RenderPageToExistingTexture(PDFPage page, Texture2D texture, object callback, RenderSettings settings, byte[] pixels)
		{
			texture.pixels = pixels;
		}
	}
}
