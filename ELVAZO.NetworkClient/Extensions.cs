/*
 * Helpers the controller calls on strings and on the element list of a screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public static class Extensions
    {
        /// <summary>
        /// Pads with spaces or cuts, so the result has exactly the given length.
        /// </summary>
        public static string PadExactRight(this string value, int length)
        {
            return (value ?? "").PadRight(length).Substring(0, length);
        }

        public static IEnumerable<ScreenElement> WhereScreenElement(this List<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            return elements.Where(predicate);
        }

        public static ScreenElement FindScreenElement(this List<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            return elements.FirstOrDefault(predicate);
        }

        public static ScreenField FindScreenField(this List<ScreenElement> elements, Func<ScreenField, bool> predicate)
        {
            return elements.OfType<ScreenField>().FirstOrDefault(predicate);
        }
    }
}
