using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a picture placed in a cell (as the cell's value).
	/// </summary>
	public class XLPictureShape
	{
		/// <summary>
		/// Initializes a picture sized and aligned inside a cell.
		/// </summary>
		/// <param name="image">The picture.</param>
		/// <param name="size">Size of the cell, in twips.</param>
		/// <param name="ha">Horizontal alignment of the picture in the cell.</param>
		/// <param name="va">Vertical alignment of the picture in the cell.</param>
		/// <param name="scaling">How the picture is sized.</param>
		public XLPictureShape(BitmapSource image, Size size, HorizontalAlignment ha, VerticalAlignment va, ImageScaling scaling)
		{
			Image = image;
			// natural size: device-independent pixels (1/96 inch) are 15 twips
			double w = image.Width * 15, h = image.Height * 15;
			if (scaling == ImageScaling.AspectFit && w > 0 && h > 0)
			{
				double scale = Math.Min(size.Width / w, size.Height / h);
				w *= scale;
				h *= scale;
			}
			double x = ha == HorizontalAlignment.Right ? size.Width - w
				: ha == HorizontalAlignment.Left ? 0 : (size.Width - w) / 2;
			double y = va == VerticalAlignment.Bottom ? size.Height - h
				: va == VerticalAlignment.Top ? 0 : (size.Height - h) / 2;
			Rectangle = new Rect(Math.Max(0, x), Math.Max(0, y), w, h);
		}

		internal XLPictureShape(BitmapSource image, Rect rectangle)
		{
			Image = image;
			Rectangle = rectangle;
		}

		/// <summary>Gets the picture.</summary>
		public BitmapSource Image { get; private set; }
		/// <summary>Gets or sets the picture's place inside its cell, in twips from the cell's top left corner.</summary>
		public Rect Rectangle { get; set; }

		// The picture as PNG bytes, for saving.
		internal byte[] GetPngBytes()
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(Image));
			using (var ms = new MemoryStream())
			{
				encoder.Save(ms);
				return ms.ToArray();
			}
		}

		// A picture from PNG, JPEG or other bytes the WPF decoders read, for loading.
		internal static BitmapSource DecodeImage(byte[] data)
		{
			using (var ms = new MemoryStream(data))
				return BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
		}
	}
}
