using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvovio.Ini
{
    /// <summary>Serializes and deserializes ini files into object instances.</summary>
    public class IniSerializer
    {
        /// <summary>
        /// Invariant culture keeps name comparisons and value conversions independent of the
        /// machine's locale.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CultureInfo _ic = CultureInfo.InvariantCulture;
        /// <summary>
        /// Only public instance properties are considered. The GetProperty and SetProperty flags do
        /// not filter GetProperties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly BindingFlags _bf = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty;
        private readonly Type _type;
        /// <summary>
        /// Holds only properties that carry exactly one IniSectionAttribute. It is built once per
        /// serializer.
        /// </summary>
        private Dictionary<IniSectionAttribute, PropertyInfo> _sectionPropertyInfos;
        /// <summary>
        /// Counts every physical line read, including blanks and comments, so IniException can
        /// report the file position.
        /// </summary>
        private int _rowNumber;
        private string _row;
        /// <summary>
        /// Suppresses the blank line before the first section. These fields change during each
        /// call, so one instance must not serve two calls at once.
        /// </summary>
        private bool _first = true;

        /// <summary>Initializes a new instance of the <see cref="IniSerializer"/> class.</summary>
        /// <param name="type">The type of the object to serialize or deserialize.</param>
        /// <exception cref="ArgumentNullException">type is a null reference.</exception>
        public IniSerializer(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            _type = type;
            // Reflection runs here, so an abstract section type fails at construction rather than
            // while reading.
            LoadSectionInfos();
        }

        private void LoadSectionInfos()
        {
            _sectionPropertyInfos = new Dictionary<IniSectionAttribute, PropertyInfo>();
            foreach (var property in SectionPropertyInfos())
            {
                var attributes = (IniSectionAttribute[])property.GetCustomAttributes(typeof(IniSectionAttribute), true);
                if (attributes.Length == 1)
                {
                    // Sections are created with Activator.CreateInstance, so abstract types are
                    // refused; an abstract or interface property may name a concrete PropertyType.
                    if ((attributes[0].PropertyType ?? property.PropertyType).IsAbstract)
                        throw new InvalidOperationException("Abstract types are not supported.");

                    _sectionPropertyInfos.Add(attributes[0], property);
                }
            }
        }

        private PropertyInfo[] SectionPropertyInfos()
        {
            return _type.GetProperties(_bf);
        }

        /// <summary>Serializes an object instance into an ini file.</summary>
        /// <param name="textWriter">The text writer that writes the ini file to disk.</param>
        /// <param name="item">The instance of the object to serialize.</param>
        /// <exception cref="ArgumentNullException">textWriter or item is a null reference.</exception>
        public void Serialize(TextWriter textWriter, object item)
        {
            if (textWriter == null)
                throw new ArgumentNullException("textWriter");

            if (item == null)
                throw new ArgumentNullException("item");

            // Reset so every Serialize call starts without a leading blank line.
            _first = true;
            foreach (var sectionInfo in _sectionPropertyInfos)
                WriteSection(textWriter, item, sectionInfo.Key, sectionInfo.Value);

            // Flushes but does not close, because the caller owns the writer.
            textWriter.Flush();
        }

        /// <summary>Writes a section from the specified section instance to the ini file.</summary>
        /// <param name="writer">The text writer that writes the ini file to disk.</param>
        /// <param name="item">The parent instance that contains the section.</param>
        /// <param name="isa">The section attribute that is associated with the section.</param>
        /// <param name="pi">The section property info.</param>
        /// <exception cref="ArgumentNullException">writer or item or isa or pi is a null reference.</exception>
        protected virtual void WriteSection(TextWriter writer, object item, IniSectionAttribute isa, PropertyInfo pi)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (item == null)
                throw new ArgumentNullException("item");

            if (isa == null)
                throw new ArgumentNullException("isa");

            if (pi == null)
                throw new ArgumentNullException("pi");

            IList collection;
            if (isa.IsCollection)
            {
                // A collection property must hold a non-null IList. Each element is written as its
                // own section under the same header.
                collection = (IList)pi.GetValue(item, null);
            }
            else
            {
                collection = new object[] { pi.GetValue(item, null) };
            }

            foreach (var section in collection)
            {
                // A null section has nothing to write, so it gets no header either.
                if (section == null)
                    continue;

                string sectionName;
                if (isa.SectionName.Length == 0)
                    sectionName = pi.Name;
                else
                    sectionName = isa.SectionName;

                if (!_first) writer.WriteLine();
                writer.WriteLine("[{0}]", sectionName);
                // Properties come from each element's runtime type, so properties of a derived
                // type are written too.
                foreach (var property in section.GetType().GetProperties(_bf))
                {
                    var attributes = (IniPropertyAttribute[])property.GetCustomAttributes(typeof(IniPropertyAttribute), true);
                    // ReadOnly properties are not written, but FindAndSetPropertyValue still reads
                    // them back from the file.
                    if (attributes.Length == 1 && !attributes[0].ReadOnly)
                    {
                        string name;
                        if (attributes[0].Name.Length == 0)
                            name = property.Name;
                        else
                            name = attributes[0].Name;

                        var value = property.GetValue(section, null);
                        string str;
                        if (value == null)
                            str = string.Empty;
                        else
                            str = Convert.ToString(value, _ic);

                        // Null or empty values produce no line. When read back, the property keeps
                        // the value its constructor gave it.
                        if (str.Length > 0)
                            writer.WriteLine("{0} = {1}", name, str);
                    }
                }
                _first = false;
            }
        }

        /// <summary>Deserializes an object instance from ini file.</summary>
        /// <param name="textReader">The text reader that reads the ini file from disk.</param>
        /// <returns>The deserialized instance.</returns>
        /// <exception cref="ArgumentNullException">textReader is a null reference.</exception>
        /// <exception cref="IniException">A deserialization error occurred.</exception>
        public object Deserialize(TextReader textReader)
        {
            if (textReader == null)
                throw new ArgumentNullException("textReader");

            // The root type needs a public parameterless constructor. This call sits outside the
            // try, so its failures are not wrapped in IniException.
            var result = Activator.CreateInstance(_type);
            try
            {
                _rowNumber = 0;

                try
                {
                    ReadNextRow(textReader);
                    while (_row != null)
                    {
                        // Lines before the first header, and lines of sections that match no
                        // property, are skipped here one by one.
                        if (IsSectionHeader(_row))
                        {
                            // ReadSection leaves _row on the next header or null, so no extra read
                            // is needed.
                            ReadSection(textReader, result);
                        }
                        else
                        {
                            ReadNextRow(textReader);
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    // File not found so skip reading
                }
            }
            catch (IniException)
            {
                // Rethrown as is so it is not wrapped twice. Any other exception is wrapped with
                // the number of the last line read.
                throw;
            }
            catch (Exception ex)
            {
                throw new IniException(_rowNumber, ex);
            }

            return result;
        }

        /// <summary>Reads the section found in the ini file.</summary>
        /// <param name="textReader">The text reader that reads the ini file from disk.</param>
        /// <param name="item">The parent instance of the section being read.</param>
        /// <exception cref="ArgumentNullException">textReader or item is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The current text row being processed isn't a section header.</exception>
        protected virtual void ReadSection(TextReader textReader, object item)
        {
            if (textReader == null)
                throw new ArgumentNullException("textReader");

            if (item == null)
                throw new ArgumentNullException("item");

            if (!IsSectionHeader(_row))
                throw new InvalidOperationException("Not positioned at section header.");

            // Only brackets are removed, so "[ Name ]" keeps its spaces and won't match "Name".
            // "[[A]]" gives "A".
            var sectionName = _row.TrimStart(new[] { '[' }).TrimEnd(new[] { ']' });
            var foundSection = false;
            foreach (var kvp in _sectionPropertyInfos)
            {
                // Matched case-insensitively against the attribute's section name, not the
                // property name. The first match wins.
                if (string.Compare(kvp.Key.SectionName, sectionName, true, _ic) == 0)
                {
                    ReadSectionProperties(textReader, item, kvp.Value, kvp.Key);
                    foundSection = true;
                    break;
                }
            }

            // Moves past an unknown header so the loop in Deserialize can continue.
            if (!foundSection)
                ReadNextRow(textReader);
        }

        /// <summary>Reads the section properties.</summary>
        /// <param name="reader">The text reader that reads the ini file from disk.</param>
        /// <param name="item">The parent instance of the property being read.</param>
        /// <param name="pi">The property info.</param>
        /// <param name="isa">The section attribute.</param>
        /// <exception cref="ArgumentNullException">reader or item or pi or isa is a null reference.</exception>
        protected virtual void ReadSectionProperties(TextReader reader, object item, PropertyInfo pi, IniSectionAttribute isa)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (item == null)
                throw new ArgumentNullException("item");

            if (pi == null)
                throw new ArgumentNullException("pi");

            if (isa == null)
                throw new ArgumentNullException("isa");

            object instance;
            PropertyInfo[] piCollection;
            // A non-null PropertyType lets a base-typed or interface-typed property receive a
            // concrete instance. Passing true also allows a non-public parameterless constructor.
            if (isa.PropertyType == null)
            {
                piCollection = pi.PropertyType.GetProperties(_bf);
                instance = Activator.CreateInstance(pi.PropertyType, true);
            }
            else
            {
                instance = Activator.CreateInstance(isa.PropertyType, true);
                piCollection = isa.PropertyType.GetProperties(_bf);
            }

            ReadNextRow(reader);
            while ((_row != null) && !IsSectionHeader(_row))
            {
                // At most two parts, so '=' inside the value survives: "Url = a=b" gives the key
                // "Url " and the value " a=b".
                var setting = _row.Split(new[] { '=' }, 2);
                if (setting.Length == 2)
                    FindAndSetPropertyValue(instance, piCollection, setting[0], setting[1]);

                ReadNextRow(reader);
            }

            object val;
            if (isa.PropertyType == null)
                val = Convert.ChangeType(instance, pi.PropertyType, _ic);
            else
                val = Convert.ChangeType(instance, isa.PropertyType, _ic);

            // The list must already exist on item, and each repeated header appends one element. A
            // non-collection section that appears twice keeps the values of the last one.
            if (isa.IsCollection)
                ((IList)pi.GetValue(item, null)).Add(val);
            else
                pi.SetValue(item, val, null);
        }

        /// <summary>Find a property with the specified property name in a <see cref="PropertyInfo"/> array and sets it's value from the specified value.</summary>
        /// <param name="instance">The instance to set the property value in.</param>
        /// <param name="pi">The property info collection.</param>
        /// <param name="propertyName">The name of the property to find.</param>
        /// <param name="value">The property value.</param>
        protected virtual void FindAndSetPropertyValue(object instance, PropertyInfo[] pi, string propertyName, string value)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            if (pi == null)
                throw new ArgumentNullException("pi");

            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            if (value == null)
                throw new ArgumentNullException("value");

            propertyName = propertyName.Trim();
            value = value.Trim();
            // The first matching property wins. When the attribute gives a name, the CLR property
            // name no longer matches. Unknown keys and properties without IniPropertyAttribute are
            // ignored.
            foreach (var p in pi)
            {
                var attributes = (IniPropertyAttribute[])p.GetCustomAttributes(typeof(IniPropertyAttribute), true);
                if (attributes.Length == 1)
                {
                    if ((attributes[0].Name.Length > 0) && (string.Compare(attributes[0].Name, propertyName, true, _ic) == 0))
                    {
                        SetPropertyValue(p, instance, value);
                        break;
                    }
                    if ((attributes[0].Name.Length == 0) && (string.Compare(p.Name, propertyName, true, _ic) == 0))
                    {
                        SetPropertyValue(p, instance, value);
                        break;
                    }
                }
            }
        }

        /// <summary>Sets the property value from the specified value.</summary>
        /// <param name="propertyInfo">The property info.</param>
        /// <param name="instance">The instance to set the property value in.</param>
        /// <param name="value">The value.</param>
        protected virtual void SetPropertyValue(PropertyInfo propertyInfo, object instance, string value)
        {
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            if (instance == null)
                throw new ArgumentNullException("instance");

            if (value == null)
                throw new ArgumentNullException("value");

            object val = null;
            // Guid and Uri are not IConvertible, so they are built directly. An empty value leaves
            // the property unchanged.
            if (propertyInfo.PropertyType == typeof(Guid))
            {
                if (value.Length > 0)
                    val = new Guid(value);
            }
            else if (propertyInfo.PropertyType == typeof(Uri))
            {
                if (value.Length > 0)
                    val = new Uri(value);
            }
            else if (propertyInfo.PropertyType.IsEnum)
            {
                // Case-sensitive. Accepts names, comma-separated flag names or numbers. An empty
                // value throws.
                val = Enum.Parse(propertyInfo.PropertyType, value);
            }
            else
            {
                // An empty value throws FormatException for numeric types but assigns "" to a
                // string. Nullable property types throw InvalidCastException here.
                val = Convert.ChangeType(value, propertyInfo.PropertyType, _ic);
            }

            // Null occurs only for an empty Guid or Uri, which keeps the existing value.
            if (val != null)
                propertyInfo.SetValue(instance, val, null);
        }

        /// <summary>Reads the next row from the ini file and skips all blank lines or comments.</summary>
        /// <param name="reader">The reader that reads the ini file from disk.</param>
        /// <exception cref="ArgumentNullException">Reader is a null reference.</exception>
        protected virtual void ReadNextRow(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Only lines starting with an apostrophe are comments. "; x = 1" is read as the key ";
            // x", and trailing text after a value is kept.
            do
            {
                _row = reader.ReadLine();
                // Leaves _row null at end of input, which every caller treats as the end marker.
                if (_row == null) break;
                // Counted before the skip test, so the number matches the physical line.
                _rowNumber++;
                _row = _row.Trim();
            } while ((_row.StartsWith("'", StringComparison.Ordinal)) || (_row.Length == 0));
        }

        /// <summary>Determines whether the specified string is a section header.</summary>
        /// <param name="value">The value to check.</param>
        /// <returns><c>true</c> if the value is section header; other <c>false</c>.</returns>
        protected virtual bool IsSectionHeader(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The whole trimmed line must be bracketed, so "[A] ' note" is not a header.
            return Regex.IsMatch(value, @"^\[.*\]$");
        }

        /// <summary>Deserializes an object from a file.</summary>
        /// <param name="fileName">The name of the file to deserialize from.</param>
        /// <param name="type">The type of the object to deserialize.</param>
        /// <returns>The object that was deserialize from the specified file.</returns>
        /// <exception cref="ArgumentNullException">fileName or type is a null reference.</exception>
        public static object Read(string fileName, Type type)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (type == null)
                throw new ArgumentNullException("type");

            var serializer = new IniSerializer(type);
            // true detects the encoding from the byte order mark, so the UTF-16 files written by
            // Write read back correctly.
            using (var reader = new StreamReader(fileName, true))
            {
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>Serializes an object into a file.</summary>
        /// <param name="fileName">The name of the file to serialize to.</param>
        /// <param name="item">The object to serialize.</param>
        /// <exception cref="ArgumentNullException">fileName or item is a null reference.</exception>
        public static void Write(string fileName, object item)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (item == null)
                throw new ArgumentNullException("item");

            var serializer = new IniSerializer(item.GetType());
            // Overwrites any existing file and writes UTF-16 with a byte order mark.
            using (var writer = new StreamWriter(fileName, false, Encoding.Unicode))
            {
                serializer.Serialize(writer, item);
            }
        }
    }
}
