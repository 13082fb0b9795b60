using System;

namespace Valvovio.Ini
{
    /// <summary>Marks the property that represents the section, when serializing and deserializing an INI file.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IniSectionAttribute : Attribute
    {
        private string _sectionName;
        /// <summary>
        /// When null, the declared property type is instantiated. Otherwise this type is, and it
        /// must be assignable to the property or added to its list.
        /// </summary>
        private Type _propertyType;
        /// <summary>
        /// Set as a named argument, e.g. [IniSection("Item", IsCollection = true)]. The property
        /// must then hold an IList created by its owner.
        /// </summary>
        private bool _isCollection;

        /// <summary>Initializes a new instance of the <see cref="IniSectionAttribute"/> class.</summary>
        /// <param name="sectionName">The name of the section that the property represents.</param>
        /// <exception cref="ArgumentNullException">sectionName is a null reference.</exception>
        public IniSectionAttribute(string sectionName) : this(sectionName, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="IniSectionAttribute"/> class.</summary>
        /// <param name="sectionName">The name of the section that the property represents.</param>
        /// <param name="propertyType">The actual type to instantiate.</param>
        /// <exception cref="ArgumentNullException">sectionName is a null reference.</exception>
        public IniSectionAttribute(string sectionName, Type propertyType)
        {
            // Empty names are rejected too, so SectionName is never empty.
            if (string.IsNullOrEmpty(sectionName))
                throw new ArgumentNullException("sectionName");

            _sectionName = sectionName;
            _propertyType = propertyType;
        }

        /// <summary>Gets the name of the section that the property represents.</summary>
        public string SectionName
        {
            get { return _sectionName; }
        }

        /// <summary>Gets the actual type to instantiate.</summary>
        public Type PropertyType
        {
            get { return _propertyType; }
        }

        /// <summary>Describes whether the section can occur more then once.</summary>
        /// <remarks>When this property is <c>true</c> then the section is treated as an <see cref="System.Collections.IList"/>.</remarks>
        public bool IsCollection
        {
            get { return _isCollection; }
            set { _isCollection = value; }
        }
    }
}
