// Stand-in for Atalasoft DotImage's image sources: a caller walks the frames of a source in order
// or by index; a derived source supplies the LowLevel members.
using System;

namespace Atalasoft.Imaging
{
	/// <summary>An image acquired from a source; the reloader is not kept.</summary>
	public class ImageSourceNode
	{
		public ImageSourceNode(AtalaImage image, object reloader)
		{
			Image = image;
		}

		public AtalaImage Image { get; private set; }
	}

	public abstract class RandomAccessImageSource : IDisposable
	{
		public AtalaImage AcquireNext()
		{
			return LowLevelAcquireNextImage().Image;
		}

		public AtalaImage Acquire(int index)
		{
			return LowLevelAcquire(index).Image;
		}

		public bool HasMoreImages()
		{
			return LowLevelHasMoreImages();
		}

		public void SkipNext()
		{
			LowLevelSkipNextImage();
		}

		public void Reset()
		{
			LowLevelFlushOnReset();
			LowLevelReset();
		}

		public int TotalImages
		{
			get { return LowLevelTotalImagesKnown() ? LowLevelTotalImages() : -1; }
		}

		protected abstract ImageSourceNode LowLevelAcquireNextImage();
		protected abstract ImageSourceNode LowLevelAcquire(int index);
		protected abstract void LowLevelDispose();
		protected abstract bool LowLevelFlushOnReset();
		protected abstract bool LowLevelHasMoreImages();
		protected abstract void LowLevelReset();
		protected abstract void LowLevelSkipNextImage();
		protected abstract int LowLevelTotalImages();
		protected abstract bool LowLevelTotalImagesKnown();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
