using System;

namespace Valvovio.Ini
{
	/// <summary>
	/// Defines property as an Ini object's value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IniPropertyAttribute : Attribute
	{
		// Private
		private string _name;
		private bool _readOnly;
		private object _defaultValue;

		/// <summary>
		/// Initializes an instance of <see cref="Valvovio.Ini.IniPropertyAttribute"/> class.
		/// </summary>
		public IniPropertyAttribute() : this("") { }

		/// <summary>
		/// Initializes an instance of <see cref="Valvovio.Ini.IniPropertyAttribute"/> class.
		/// </summary>
		/// <param name="name">Name of the Ini key-value pair.</param>
		/// <exception cref="System.ArgumentNullException">name was null.</exception>
		public IniPropertyAttribute(string name)
		{
			// The parameterless constructor passes an empty string, so Name is never null but may
			// be empty.
			if (name == null) throw new ArgumentNullException("name");

			_name = name;
		}

		/// <summary>
		/// Gets name of the Ini key-value pair.
		/// </summary>
		public string Name { get { return _name; } }

		/// <summary>
		/// Sets whether property is read-only or not. Default value is false.
		/// </summary>
		/// <value>True or false.</value>
		public bool ReadOnly { get { return _readOnly; } set { _readOnly = value; } }

		/// <summary>
		/// The compiler warns wherever this property is used, and the value is only stored.
		/// </summary>
		[Obsolete("This property is not yet implemented.")]
		public object DefaultValue { get { return _defaultValue; } set { _defaultValue = value; } }
	}
}
