// Stand-in for ZXing's engine binding: a BarcodeWriter that renders the package's BitMatrix to Color32 pixels.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
	public class BarcodeWriter : BarcodeWriter<Color32[]>
	{
		public BarcodeWriter()
		{
			Renderer = new Color32Renderer();
		}
	}

	//黑白像素, 逐行存放 (y * Width + x)
	public class Color32Renderer : IBarcodeRenderer<Color32[]>
	{
		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
		{
			return Render(matrix, format, content, null);
		}

		public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			Color32[] pixels = new Color32[matrix.Width * matrix.Height];
			for (int y = 0; y < matrix.Height; y++)
				for (int x = 0; x < matrix.Width; x++)
					pixels[y * matrix.Width + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
			return pixels;
		}
	}
}
