using System;
using System.Diagnostics;

namespace Valvovio
{
	/// <summary>
	/// Hands out the one instance of T that its allocator TAllocator makes; the allocator is made
	/// on the first use of <see cref="Instance"/>.
	/// </summary>
	/// <typeparam name="T">Object type which will be singleton.</typeparam>
	/// <typeparam name="TAllocator">Allocator that creates the instance.</typeparam>
	[Serializable]
	[DebuggerNonUserCode]
	public class Singleton<T, TAllocator> : IDisposable
		where T : class
		where TAllocator : Allocator<T>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly Lazy<TAllocator> _allocator = new Lazy<TAllocator>(() => (TAllocator)Activator.CreateInstance(typeof(TAllocator), true));

		/// <summary>
		/// Returns the Singleton of T
		/// </summary>
		public static T Instance
		{
			get { return _allocator.Value.Instance; }
		}

		/// <summary>
		/// Releases the resources of this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources of this instance; derived types override it to release theirs.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
