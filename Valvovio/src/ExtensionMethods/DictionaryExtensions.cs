using System;
using System.Collections.Generic;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> type.
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="dictionary">Instance of <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>.</param>
		/// <param name="key">The key of the value to get.</param>
		/// <returns>The value associated with the specified key.</returns>
		public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}
			// Only reference-type or nullable keys can be null here; for value-type keys this
			// check never trips.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			// ContainsKey followed by the indexer does two lookups; a missing key becomes a
			// KeyNotFoundException whose message carries the key's text.
			if (dictionary.ContainsKey(key))
			{
				return dictionary[key];
			}
			throw new System.Collections.Generic.KeyNotFoundException("Dictionary doesn't contain key '" + key + "'");
		}

		/// <summary>
		/// Gets the value associated with the specified key.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="dictionary">Instance of <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>.</param>
		/// <param name="key">The key of the value to get.</param>
		/// <param name="defaultValue">Default value if key isn't found.</param>
		/// <returns>The value associated with the specified key.</returns>
		public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			// A key that is present with a default-typed value still returns that stored value,
			// not defaultValue.
			if (dictionary.ContainsKey(key))
			{
				return dictionary[key];
			}
			return defaultValue;
		}

		/// <summary>
		/// Sets the value associated with the specified key.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="dictionary">Instance of <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>.</param>
		/// <param name="key">The key of the value to set.</param>
		/// <param name="value">The associated value.</param>
		public static void SetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			// Unlike Add alone, this never throws on a duplicate key; the existing entry is
			// overwritten.
			if (dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
			}
			else
			{
				dictionary.Add(key, value);
			}
		}
	}
}
