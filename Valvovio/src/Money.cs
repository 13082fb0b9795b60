using System;
using System.Globalization;
using System.Diagnostics;

namespace Valvovio
{
    /// <summary>
    /// Represents a currency as a decimal value. Provides 
    /// simple arithmetic functions and comparators and 
    /// currency formatting tools.
    /// Mathematic operators are only supported within a 
    /// single region. Mathematic operators will throw a
    /// RegionMismatchException if the two Money operands 
    /// represent a different Regions. 
    /// The algorithms will still execute the binary operator
    /// functions for +, -, *, or /, only between two Money
    /// operands, it will not support any other typedata and
    /// operations.
    /// </summary>
    [Serializable]
    public struct Money : ICloneable, IFormattable
    {
        /// <summary>
        /// This captures the current culture once, when the type is initialised. Later changes to
        /// the thread culture do not affect it.
        /// </summary>
        public static readonly Money Empty = new Money(0, CultureInfo.CurrentCulture);

        /// <summary>
        /// Creates a new instance of the Money struct. Culture 
        /// info is derived from the current culture.
        /// </summary>
        /// <param name="value">decimal value.</param>
        public Money(decimal value) : this(value, CultureInfo.CurrentCulture) { }
        /// <summary>
        /// Creates a new instance of the Money struct. 
        /// The culture is derived from the region.
        /// </summary>
        /// <param name="value">decimal value</param>
        /// <param name="region">region info</param>
        public Money(decimal value, RegionInfo region)
        {
            if (region == null)
                throw new ArgumentNullException("region");

            _value = value;
            _region = region;
            _culture = FindCultureForRegion(_region);
        }
        /// <summary>
        /// Creates a new instance of the money structure with the
        /// a decimal value and the specified culture info.
        /// </summary>
        /// <param name="value">decimal value.</param>
        /// <param name="culture">culture object.</param>
        public Money(decimal value, CultureInfo culture)
        {
            // A null culture falls back to the current culture, whereas the RegionInfo constructor
            // throws on null.
            if (culture == null)
                culture = CultureInfo.CurrentCulture;
            // A neutral culture such as "en" names no country, and the RegionInfo built below
            // needs a specific one.
            if (culture.IsNeutralCulture)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Culture ID {0} is a neutral culture; only specific cultures supported.", culture.LCID));
            _value = value;
            _culture = culture;
            // RegionInfo requires a specific culture to initialize; its name serves also where
            // the LCID is a shared custom one.
            _region = new RegionInfo(_culture.Name);
        }

        private decimal _value;
        private CultureInfo _culture;
        private RegionInfo _region;
        // finds a CultureInfo instance where the name 
        // contains region. 
        // If we cannot find a matching culture then we 
        // return a culture using the region name.
        // Example:
        // cultureinfo name = "en-GB"
        // region name = "GB"
        // we search the cultures and find a match.
        private static CultureInfo FindCultureForRegion(RegionInfo region)
        {
            CultureInfo culture;
            try
            {
                // A two-letter region name such as "GB" becomes "-gb", so the search below
                // matches "en-gb" but not a culture whose language or script part merely contains
                // "gb". The first specific culture enumerated wins, so a region shared by several
                // languages gets whichever of them comes first.
                string name = region.Name.ToLowerInvariant();
                if (name.IndexOf('-') == -1)
                    name = "-" + name;
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    if (ci.Name.ToLowerInvariant().EndsWith(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return ci;
                    }
                }
                // This runs only when no specific culture name contains the region. An unknown
                // name throws here and is wrapped below.
                culture = CultureInfo.GetCultureInfo(region.Name);
            }
            catch (Exception ex)
            {
                // Any failure in the lookup reaches the caller as RegionMismatchException, with
                // the original exception kept as the inner one.
                throw new RegionMismatchException(ex.Message, ex);
            }
            return culture;
        }

        /// <summary>
        /// The numeric value of the Money object.
        /// </summary>
        public decimal Value
        {
            [DebuggerStepThrough]
            get { return _value; }
            [DebuggerStepThrough]
            set { _value = value; }
        }

        /// <summary>
        /// The culture info for Money object.
        /// </summary>
        public CultureInfo Culture
        {
            [DebuggerStepThrough]
            get { return _culture; }
        }

        /// <summary>
        /// The Region for preferences/specification for the Money object.
        /// </summary>
        public RegionInfo Region
        {
            [DebuggerStepThrough]
            get { return _region; }
        }

        /// <summary>
        /// Clone support
        /// </summary>
        public object Clone()
        {
            // The region is derived again from the culture's LCID, which yields the same region as
            // the original.
            return new Money(_value, _culture);
        }

        /// <summary>
        /// Tests for the same value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is Money && Equals((Money)obj);
        }

        /// <summary>
        /// Tests for equal value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Equals(Money value)
        {
            // Equality compares region and value only, so two amounts with different cultures of
            // the same region are equal.
            if (_region.Equals(value.Region) && _value == value.Value)
                return true;
            return false;
        }

        /// <summary>
        /// hashcode override
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Region and value, the same as Equals compares.
            return _region.GetHashCode() ^ _value.GetHashCode();
        }

        // Let's make sure we don't try to do mathematical 
        // operations on two different RegionInfo objects.
        private static bool CanDoMaths(Money[] m)
        {
            // An empty array fails the check, so Sum of an empty array throws
            // RegionMismatchException rather than returning zero. A null array throws at m.Length.
            if (m.Length == 0)
                return false;
            RegionInfo first = m[m.GetLowerBound(0)].Region;
            foreach (Money item in m)
                if (!item.Region.Equals(first))
                    return false;
            return true;
        }

        /// <summary>
        /// Addition operator
        /// </summary>
        /// <param name="money1"></param>
        /// <param name="money2"></param>
        /// <returns></returns>
        public static Money Add(Money money1, Money money2)
        {
            return money1 + money2;
        }
        /// <summary>
        /// Addition operator
        /// </summary>
        public static Money operator +(Money money1, Money money2)
        {
            // The result keeps money1's region, and its culture is looked up again from that
            // region. It may therefore differ from the culture of either operand.
            if (!CanDoMaths(new Money[] { money1, money2 }))
                throw new RegionMismatchException();
            return new Money(money1.Value + money2.Value, money1.Region);
        }

        /// <summary>
        /// Subtraction operator
        /// </summary>
        /// <param name="money1"></param>
        /// <param name="money2"></param>
        /// <returns></returns>
        public static Money Subtract(Money money1, Money money2)
        {
            return money1 - money2;
        }
        /// <summary>
        /// Subtraction operator
        /// </summary>
        public static Money operator -(Money money1, Money money2)
        {
            if (!CanDoMaths(new Money[] { money1, money2 }))
                throw new RegionMismatchException();
            return new Money(money1.Value - money2.Value, money1.Region);
        }

        /// <summary>
        /// Multiplication operator
        /// </summary>
        /// <param name="money1"></param>
        /// <param name="money2"></param>
        /// <returns></returns>
        public static Money Multiply(Money money1, Money money2)
        {
            return money1 * money2;
        }
        /// <summary>
        /// Multiplication operator
        /// </summary>
        public static Money operator *(Money money1, Money money2)
        {
            if (!CanDoMaths(new Money[] { money1, money2 }))
                throw new RegionMismatchException();
            return new Money(money1.Value * money2.Value, money1.Region);
        }

        /// <summary>
        /// Division operator
        /// </summary>
        /// <param name="money1"></param>
        /// <param name="money2"></param>
        /// <returns></returns>
        public static Money Divide(Money money1, Money money2)
        {
            return money1 / money2;
        }
        /// <summary>
        /// Division operator
        /// </summary>
        public static Money operator /(Money money1, Money money2)
        {
            if (!CanDoMaths(new Money[] { money1, money2 }))
                throw new RegionMismatchException();
            // A zero divisor throws DivideByZeroException. Results outside the decimal range throw
            // OverflowException, and the same applies to * + and -.
            return new Money(money1.Value / money2.Value, money1.Region);
        }

        /// <summary>
        /// Mod operator
        /// </summary>
        /// <param name="money1"></param>
        /// <param name="money2"></param>
        /// <returns></returns>
        public static Money Mod(Money money1, Money money2)
        {
            return money1 % money2;
        }
        /// <summary>
        /// Mod operator
        /// </summary>
        public static Money operator %(Money money1, Money money2)
        {
            if (!CanDoMaths(new Money[] { money1, money2 }))
                throw new RegionMismatchException();
            // The sign of the result follows money1. For example, -7 % 3 gives -1.
            return new Money(money1.Value % money2.Value, money1.Region);
        }

        /// <summary>
        /// Comparison operators for equals, not equal,
        /// greater than or equal, less than or equal.
        /// </summary>
        public static bool operator ==(Money money1, Money money2)
        {
            return money1.Value == money2.Value && money1.Region.Equals(money2.Region);
        }
        /// <summary>
        /// Comparison operators for equals, not equal,
        /// greater than or equal, less than or equal.
        /// </summary>
        public static bool operator !=(Money money1, Money money2)
        {
            return money1.Value != money2.Value || !money1.Region.Equals(money2.Region);
        }
        /// <summary>
        /// Comparison operators for equals, not equal,
        /// greater than or equal, less than or equal.
        /// </summary>
        public static bool operator >=(Money money1, Money money2)
        {
            // When the regions differ, this and <= both return false, so neither a >= b nor a <= b
            // holds. Comparing amounts from different regions never throws.
            return money1.Value >= money2.Value && money1.Region.Equals(money2.Region);
        }
        /// <summary>
        /// Comparison operators for equals, not equal,
        /// greater than or equal, less than or equal.
        /// </summary>
        public static bool operator <=(Money money1, Money money2)
        {
            return money1.Value <= money2.Value && money1.Region.Equals(money2.Region);
        }

        /// <summary>
        /// returns the sum of all money objects in the array
        /// </summary>
        /// <param name="values">array of money objects</param>
        /// <returns></returns>
        public static Money Sum(Money[] values)
        {
            if (!CanDoMaths(values))
                throw new RegionMismatchException();
            // CanDoMaths has already ensured that the array is non-empty and that all entries
            // share one region.
            Money total = new Money(0, values[0].Region);
            foreach (Money item in values)
                total.Value += item.Value;
            return total;
        }

        /// <summary>
        /// returns the result of Value.ToString("C", Culture)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Every constructor sets _culture, so it is null only for default(Money). That case
            // falls back to the invariant currency symbol.
            if (_culture == null)
                return _value.ToString("C", NumberFormatInfo.InvariantInfo);

            // "C" applies the culture's currency symbol, grouping and digits. For example, 1234.5
            // under en-GB gives "£1,234.50".
            return _value.ToString("C", _culture.NumberFormat);
        }
        /// <summary>
        /// Returns the string representation of the value
        /// formatted with the provided format provider.
        /// </summary>
        public string ToString(IFormatProvider formatProvider)
        {
            // This uses general formatting with no currency symbol. For example, 1234.5 gives
            // "1234.5".
            return string.Format(formatProvider, "{0}", _value);
        }
        /// <summary>
        /// Returns the string representation of the current instance
        /// using the specified format and format provider.
        /// </summary>
        string IFormattable.ToString(string format, IFormatProvider formatProvider)
        {
            // String.Format with a format item such as {0:C} reaches this method. It uses the
            // supplied provider instead of the amount's own culture.
            return _value.ToString(format, formatProvider);
        }
    }
}
