using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvovio.ExtensionMethods
{
    /// <summary>
    /// Contains string extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>Determines whether the specified string is null or empty.</summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the string is null or empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>Determines whether the specified string is a match for given <paramref name="pattern"/>.</summary>
        /// <param name="value">The value.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <returns>
        /// 	<c>true</c> if the string matches the given pattern; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">value or pattern is a null reference.</exception>
        public static bool IsMatch(this string value, string pattern)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // An empty pattern is rejected as well as a null one, and both throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(pattern))
                throw new ArgumentNullException("pattern");

            return Regex.IsMatch(value, pattern);
        }

        /// <summary>Determines whether the specified string is a valid email address.</summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the string is a valid email address; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static bool IsEmail(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            return value.IsMatch(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        /// <summary>Determines whether the specified string is a number.</summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the string is a number; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static bool IsNumber(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Only unsigned digit runs match, so "-1", "1.5" and "" return false. Without
            // RegexOptions.ECMAScript, \d also matches non-ASCII Unicode digits.
            return value.IsMatch(@"^\d+$");
        }

        /// <summary>Determines whether the specified string is base-64 encoded.</summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the string is base-64 encoded; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static bool IsBase64(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The general pattern below needs one full group of four before any padding, so a
            // four-character padded value such as "abc=" or "ab==" is accepted here instead.
            if (value.Length == 4)
                return value.IsMatch(@"^(([0-9a-zA-Z\+\/]){4}|([0-9a-zA-Z\+\/]{3}=)|([0-9a-zA-Z\+\/]{2}==))$");

            // The length must be a multiple of four with at most two '=' at the end. The empty
            // string returns false.
            return value.IsMatch(@"^([0-9a-zA-Z\+\/]{4})+(([0-9a-zA-Z\+\/]{3}=)|([0-9a-zA-Z\+\/]{2}==))?$");
        }

        /// <summary>Gets the word count of the specified string.</summary>
        /// <param name="value">The value.</param>
        /// <returns>Word count.</returns>
        public static int WordCount(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // RemoveEmptyEntries makes a run of separators count once, so "a  b\tc" gives 3. Other
            // whitespace, such as a non-breaking space, does not split words.
            return value.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>Returns a specified number of characters from the left side of the string.</summary>
        /// <param name="value">The value.</param>
        /// <param name="length">The number of characters to return.</param>
        /// <returns>The characters to return.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string Left(this string value, int length)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // A negative length makes Substring throw ArgumentOutOfRangeException.
            return length > value.Length ? value : value.Substring(0, length);
        }

        /// <summary>Returns a specified number of characters from the right side of the string.</summary>
        /// <param name="value">The value.</param>
        /// <param name="length">The number of characters to return.</param>
        /// <returns>The characters to return.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string Right(this string value, int length)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Takes the last length characters, so "abcdef".Right(2) gives "ef". A negative length
            // throws, as in Left.
            return length > value.Length ? value : value.Substring(value.Length - length, length);
        }

        /// <summary>Joins the specified string sequence with commas.</summary>
        /// <param name="collection">The string sequence.</param>
        /// <returns>The joined string.</returns>
        /// <exception cref="ArgumentNullException">collection is a null reference.</exception>
        public static string Join(this IEnumerable<string> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            return collection.Join(", ");
        }

        /// <summary>Joins the specified string sequence with the given separator.</summary>
        /// <param name="collection">The string sequence.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>The joined string.</returns>
        /// <exception cref="ArgumentNullException">collection or separator is a null reference.</exception>
        public static string Join(this IEnumerable<string> collection, string separator)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (separator == null)
                throw new ArgumentNullException("separator");

            var builder = new StringBuilder();
            var first = true;
            foreach (var value in collection)
            {
                // The separator goes before every element but the first, so null or empty
                // elements keep their places: { "", "a" } joins to ",a".
                if (!first)
                    builder.Append(separator);

                first = false;
                builder.Append(value);
            }
            return builder.ToString();
        }

        /// <summary>Encrypts a string using the RSA key in the specified key container.</summary>
        /// <param name="value">The value.</param>
        /// <param name="key">The name of the key container.</param>
        /// <returns>Encrypted string.</returns>
        /// <exception cref="ArgumentNullException">value or key is a null reference or empty.</exception>
        public static string Encrypt(this string value, string key)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // The key pair lives in the named container, and Decrypt must be given the same name.
            // If the container does not exist yet, a new key pair is generated in it.
            var csp = new CspParameters { KeyContainerName = key };
            using (var rsa = new RSACryptoServiceProvider(csp))
            {
                // Keeps the key in the container after disposal, so later calls with the same name
                // reuse the same key pair.
                rsa.PersistKeyInCsp = true;
                // OAEP padding (true) limits the input size, and UTF-16 uses two bytes per
                // character. With a 1024-bit key, 128 - 42 = 86 bytes fit, which is 43 characters.
                return rsa.Encrypt(Encoding.Unicode.GetBytes(value), true).ToBase64();
            }
        }

        /// <summary>Decrypts a string using the RSA key in the specified key container.</summary>
        /// <param name="value">The value.</param>
        /// <param name="key">The name of the key container.</param>
        /// <returns>Decrypted string.</returns>
        /// <exception cref="ArgumentNullException">value or key is a null reference. -or- key is empty.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The object is disposed.")]
        public static string Decrypt(this string value, string key)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            var csp = new CspParameters { KeyContainerName = key };
            using (var rsa = new RSACryptoServiceProvider(csp))
            {
                rsa.PersistKeyInCsp = true;
                // The value must be the base-64 text of a ciphertext made with the same container.
                // Anything else throws FormatException or CryptographicException.
                var array = Convert.FromBase64String(value);
                // Decodes as UTF-16 to match the encoding used in Encrypt.
                return Encoding.Unicode.GetString(rsa.Decrypt(array, true));
            }
        }

        /// <summary>Converts a string to its equivalent generic type.</summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>The converted type.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static T ToType<T>(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            T result = default(T);
            // An empty string skips conversion and yields default(T): 0 for int, null for
            // reference types.
            if (!string.IsNullOrEmpty(value))
            {
                var tc = TypeDescriptor.GetConverter(typeof(T));
                // Throws when the type's converter cannot convert from string or the text is
                // malformed. The cast fails if the converter returns another type.
                result = (T)tc.ConvertFrom(value);
            }

            return result;
        }

        /// <summary>Truncates the string.</summary>
        /// <param name="value">The value.</param>
        /// <param name="length">The length.</param>
        /// <returns>The truncated string.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string Truncate(this string value, int length)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Below 4 there is no room for text plus an ellipsis, so a longer value gives part of
            // "...": "abcd".Truncate(3) gives "...", "ab".Truncate(3) gives "ab". A negative
            // length throws.
            if (length < 4 && value.Length > length)
                return "...".Left(length);

            // The result never exceeds length: "abcdefgh".Truncate(6) gives "abc...".
            return value.Length <= length ? value : (value.Left(length - 3) + "...");
        }

        /// <summary>Indents each line in the specified string.</summary>
        /// <param name="value">The value.</param>
        /// <param name="amount">The amount of indent.</param>
        /// <returns>The indented string.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException">amount is less than 0.</exception>
        public static string Indent(this string value, int amount)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            if (amount < 0)
                throw new ArgumentOutOfRangeException("amount");

            var result = new StringBuilder();
            // Only Environment.NewLine splits lines, so a lone "\n" on Windows stays inside a
            // line.
            var lines = value.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                result.Append(' ', amount);
                // AppendLine also ends the last line, so "a\r\nb".Indent(2) gives "  a\r\n
                // b\r\n".
                result.AppendLine(line);
            }

            return result.ToString();
        }
    }
}
