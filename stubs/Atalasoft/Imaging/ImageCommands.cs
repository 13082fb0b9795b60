// Stand-in for Atalasoft DotImage's image commands: each does its plain work on the luminance of
// the pixels and gives a new black and white 24-bit image.
using System;

namespace Atalasoft.Imaging.ImageProcessing
{
	/// <summary>The result of a command.</summary>
	public class ImageResults
	{
		public ImageResults(AtalaImage image)
		{
			Image = image;
		}

		public AtalaImage Image { get; private set; }
	}

	public abstract class ImageCommand
	{
		public ImageResults Apply(AtalaImage image)
		{
			if (image == null) throw new ArgumentNullException("image");
			byte[] gray = image.GetGray();
			return new ImageResults(AtalaImage.FromGray(Process(gray, image.Width, image.Height), image.Width, image.Height));
		}

		/// <summary>Gives the new luminances of an image of the given size.</summary>
		protected abstract byte[] Process(byte[] gray, int width, int height);
	}
}

namespace Atalasoft.Imaging.ImageProcessing.Document
{
	/// <summary>
	/// Makes a pixel black where it is darker than the mean of the square around it, whose side is
	/// the window size, by more than a fixed share, and white elsewhere.
	/// </summary>
	public class AdaptiveThresholdCommand : ImageCommand
	{
		private const int Share = 15;
		private readonly int _window;

		public AdaptiveThresholdCommand(int windowSize)
		{
			if (windowSize < 1) throw new ArgumentOutOfRangeException("windowSize");
			_window = windowSize;
		}

		protected override byte[] Process(byte[] gray, int width, int height)
		{
			// Sums over the integral image give each window's mean in constant time.
			var integral = new long[(width + 1) * (height + 1)];
			for (int y = 0; y < height; y++)
			{
				long row = 0;
				for (int x = 0; x < width; x++)
				{
					row += gray[y * width + x];
					integral[(y + 1) * (width + 1) + x + 1] = integral[y * (width + 1) + x + 1] + row;
				}
			}
			int half = _window / 2;
			var result = new byte[gray.Length];
			for (int y = 0; y < height; y++)
			{
				int y0 = Math.Max(0, y - half), y1 = Math.Min(height, y + half + 1);
				for (int x = 0; x < width; x++)
				{
					int x0 = Math.Max(0, x - half), x1 = Math.Min(width, x + half + 1);
					long sum = integral[y1 * (width + 1) + x1] - integral[y0 * (width + 1) + x1] - integral[y1 * (width + 1) + x0] + integral[y0 * (width + 1) + x0];
					long count = (long)(x1 - x0) * (y1 - y0);
					result[y * width + x] = gray[y * width + x] * count * 100 < sum * (100 - Share) ? (byte)0 : (byte)255;
				}
			}
			return result;
		}
	}
}

namespace Atalasoft.Imaging.ImageProcessing.Filters
{
	/// <summary>
	/// Whitens dark pixels that have fewer than the given number of dark neighbours within the radius;
	/// a pixel is dark when it is darker than white by more than the contrast percentage.
	/// </summary>
	public class DustAndScratchRemovalCommand : ImageCommand
	{
		private readonly int _radius;
		private readonly int _minimumNeighbours;
		private readonly double _contrast;

		public DustAndScratchRemovalCommand(int radius, int minimumNeighbours, double contrast)
		{
			_radius = radius;
			_minimumNeighbours = minimumNeighbours;
			_contrast = contrast;
		}

		protected override byte[] Process(byte[] gray, int width, int height)
		{
			double limit = 255 * (100 - _contrast) / 100;
			var result = new byte[gray.Length];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					bool dark = gray[y * width + x] < limit;
					int neighbours = 0;
					for (int dy = -_radius; dark && dy <= _radius; dy++)
						for (int dx = -_radius; dx <= _radius; dx++)
						{
							int nx = x + dx, ny = y + dy;
							if ((dx != 0 || dy != 0) && nx >= 0 && ny >= 0 && nx < width && ny < height && gray[ny * width + nx] < limit)
								neighbours++;
						}
					result[y * width + x] = dark && neighbours >= _minimumNeighbours ? (byte)0 : (byte)255;
				}
			}
			return result;
		}
	}
}
