/*
 * Generic comparison helpers: an inclusive range test built on IComparable<T>, and membership
 * tests that compare items with the static object.Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvovio.ExtensionMethods
{
    public static class GenericExtensions
    {
        public static bool IsBetween<T>(this T value, T lowerBound, T upperBound) where T : IComparable<T>
        {
            // Both bounds are inclusive, so 5.IsBetween(1, 5) is true, and when lowerBound is
            // above upperBound no value matches.
            return value.CompareTo(lowerBound) >= 0 && value.CompareTo(upperBound) <= 0;
        }


        public static bool In<T>(this T value, params T[] items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Calling In with no arguments passes an empty array, so the result is false.
            return value.In(items.AsEnumerable());
        }

        public static bool In<T>(this T value, IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // The static Equals tolerates nulls, so a null value matches a null item.
            foreach (var item in items)
                if (Equals(item, value)) return true;

            return false;
        }
    }
}
