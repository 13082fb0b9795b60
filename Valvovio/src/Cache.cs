using System;
using System.Collections.Generic;
using System.Threading;
using Valvovio.Properties;

namespace Valvovio
{
	/// <summary>
	/// Provides a thread-safe singleton cache of key-value pairs.
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCode()]
	public abstract class Cache<TKey, TValue> : StaticSingleton<Cache<TKey, TValue>>
	{
		private Dictionary<TKey, TValue> _dictionary;
		/// <summary>
		/// One lock guards the dictionary; every member takes it before touching _dictionary.
		/// </summary>
		private ReaderWriterLock _lock;

		/// <summary>
		/// Initializes
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		protected Cache()
		{
			_dictionary = new Dictionary<TKey, TValue>();
			_lock = new ReaderWriterLock();
		}

		/// <summary>
		/// Gets the cached value of the given key.
		/// </summary>
		public virtual TValue GetItem(TKey key)
		{
			_lock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				// _dictionary is set to null by Dispose, so this check marks a disposed cache.
				if (_dictionary == null) throw new ObjectDisposedException("Cache");
				// A missing key throws KeyNotFoundException; use TryGetItem to avoid that.
				return _dictionary[key];
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Returns true and the stored value if the key exists, otherwise false and
		/// default(TValue).
		/// </summary>
		public virtual bool TryGetItem(TKey key, ref TValue value)
		{
			_lock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				if (_dictionary == null) throw new ObjectDisposedException("Cache");
				if (_dictionary.ContainsKey(key))
				{
					value = _dictionary[key];
					return true;
				}
				else
				{
					value = default(TValue);
					return false;
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Sets a cache to given key and value.
		/// </summary>
		/// <returns>True if the key was added, false if an existing value was replaced.</returns>
		public virtual bool SetItem(TKey key, TValue value)
		{
			_lock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				if (_dictionary == null) throw new ObjectDisposedException("Cache");

				// Upgrading to writer can briefly release the lock, so another writer may add the
				// same key first; the key is looked up again under the writer lock.
				if (_dictionary.ContainsKey(key) == false)
				{
					LockCookie cookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
					try
					{
						bool added = !_dictionary.ContainsKey(key);
						_dictionary[key] = value;
						return added;
					}
					finally
					{
						// The downgrade restores the reader lock so the outer finally can release
						// it.
						_lock.DowngradeFromWriterLock(ref cookie);
					}
				}

				LockCookie cookie2 = _lock.UpgradeToWriterLock(Timeout.Infinite);
				try
				{
					_dictionary[key] = value;
					return false;
				}
				finally
				{
					_lock.DowngradeFromWriterLock(ref cookie2);
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Disposes the object handler after which you can no longer use it
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Taken as writer so no reader sees the dictionary while it is cleared and nulled.
				_lock.AcquireWriterLock(Timeout.Infinite);
				try
				{
					// A second Dispose call reaches Clear on null and throws
					// NullReferenceException.
					_dictionary.Clear();
					_dictionary = null;
				}
				finally
				{
					_lock.ReleaseWriterLock();
				}
			}
			finally
			{
				// The base disposal runs even if clearing failed.
				base.Dispose(disposing);
			}
		}
	}
}
