using System;

namespace Valvovio.ExtensionMethods
{
	/// <summary>
	/// Provides extension methods for <see cref="System.Object">Object type</see>.
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Gets <see cref="System.Attribute"/>'s of type T for provided type.
		/// </summary>
		/// <typeparam name="T">Attribute type.</typeparam>
		/// <param name="value">Instance of this type.</param>
		/// <returns>Array of <typeparamref name="T"/>.</returns>
		public static T[] GetAttribute<T>(this object value) where T : Attribute
		{
			// Throws NullReferenceException on a null receiver, since GetType is called before any
			// check.
			return value.GetType().GetAttribute<T>();
		}
	}
}
