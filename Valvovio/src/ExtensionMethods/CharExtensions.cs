using System;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.Char">Char type</see>.
	/// </summary>
	public static class CharExtensions
	{
		/// <summary>
		/// Converts character to uppercase using <see cref="System.Globalization.CultureInfo.InvariantCulture"/>
		/// </summary>
		/// <param name="value">Character to convert.</param>
		/// <returns>Character in uppercase.</returns>
		public static char ToUpper(this char value)
		{
			// Only the first char of the converted string is kept, so a mapping that would yield
			// more than one char is cut to its first.
			return value.ToString().ToUpperInvariant()[0];
		}

		/// <summary>
		/// Converts character to lowercase using <see cref="System.Globalization.CultureInfo.InvariantCulture"/>
		/// </summary>
		/// <param name="value">Character to convert.</param>
		/// <returns>Character in lowercase.</returns>
		public static char ToLower(this char value)
		{
			return value.ToString().ToLowerInvariant()[0];
		}
	}
}
