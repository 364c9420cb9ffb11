/*
 * Null-propagating, function-composition and string-slicing extension helpers, all marked
 * obsolete. FindBetween is the core splitter that Between builds on. BetweenMax instead spans from
 * the first start marker to the last end marker. Foreach and In give indexed iteration and
 * membership tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Utils.Composer.Helpers
{
    [Obsolete("Используйте простой Linq")]
    public static class CommonHelper
    {
        [Obsolete("Используйте простой Linq")]
        public static R With<T, R>(this T src, Func<T, R> selector) where T : class where R : class
        {
            // Returns null instead of calling the selector when the source is null.
            return src == null ? default(R) : selector(src);
        }

        [Obsolete("Используйте простой Linq")]
        public static R Return<T, R>(this T src, Func<T, R> selector, R defval) where T : class
        {
            // Like With, but the caller supplies the value returned for a null source, and the
            // result may be a value type.
            return src != null ? selector(src) : defval;
        }

        [Obsolete("Используйте простой Linq")]
        public static R Do<T, R>(this T src, Func<T, R> selector) where T : class where R : class
        {
            return src == null ? default(R) : selector(src);
        }

        [Obsolete("Используйте простой Linq")]
        public static void Do<T>(this T src, Action<T> action) where T : class
        {
            if (src != null)
            {
                action(src);
            }
        }

        [Obsolete("Используйте простой Linq")]
        public static Func<T, R> Do<T, R>(Func<T, R> selector) where T : class where R : class
        {
            // Lifts a selector into a function that returns null for null input.
            return src => Do(src, selector);
        }

        [Obsolete("Используйте простой Linq")]
        public static Func<T, R2> Then<T, R1, R2>(this Func<T, R1> fst, Func<R1, R2> snd)
        {
            // Composes two functions: the result of fst is passed to snd.
            return src => snd(fst(src));
        }

        [Obsolete("Используйте простой Linq")]
        public static Func<T1, T2, R2> Then<T1, T2, R1, R2>(this Func<T1, T2, R1> fst, Func<R1, R2> snd)
        {
            return (src1, src2) => snd(fst(src1, src2));
        }

        [Obsolete("Используйте простой Linq")]
        public static void Foreach<T>(this IEnumerable<T> src, Action<T> action)
        {
            // Delegates to the indexed overload and drops the index.
            src.Foreach((item, i) => action(item));
        }

        [Obsolete("Используйте простой Linq")]
        public static void Foreach<T>(this IEnumerable<T> src, Action<T, int> action)
        {
            var i = 0;
            foreach (var item in src)
            {
                // The index starts at 0 and goes up by one per item, in enumeration order.
                action(item, i++);
            }
        }

        [Obsolete("Используйте простой Linq")]
        public static bool In<T>(this T src, params T[] values)
        {
            // A null params array gives false rather than throwing.
            return values != null && values.Contains(src);
        }

        [Obsolete("Используйте простой Linq")]
        public static string BetweenMax(this string value, string start, string end, bool include)
        {
            // Uses the first start and the last end. So "{a}{b}" with braces and include false
            // gives "a}{b", not "a".
            var start_item = value.IndexOf(start);
            var end_item = value.LastIndexOf(end);

            // Without include, the start marker is skipped. With include, the end marker's length
            // is added so the marker is kept.
            if (start_item >= 0 && include == false)
            {
                start_item += start.Length;
            }
            if (end_item >= 0 && include)
            {
                end_item += end.Length;
            }
            if (start_item > end_item && end_item >= 0)
            {
                throw new Exception("найдено, но в неверном порядке");
            }
            if (start_item < 0 && end_item < 0)
            {
                throw new Exception("ничего не найдено");
            }
            // When only one marker is found, the slice runs from the beginning of the string or to
            // its end. When neither is found, or the markers are out of order, an exception is
            // thrown.
            if (start_item < 0)
            {
                return value.Substring(0, end_item);
            }
            if (end_item < 0)
            {
                return value.Substring(start_item);
            }

            var range = end_item - start_item;
            return value.Substring(start_item, range);
        }

        [Obsolete("Используйте простой Linq")]
        public static string Between(this string value, string start, string end, bool include)
        {
            return value.FindBetween(start, end, include).FirstOrDefault() ?? string.Empty;
        }

        [Obsolete("Используйте простой Linq")]
        public static IEnumerable<string> FindBetween(this string value, string start, string end, bool include)
        {
            var str = value;
            // Each pass cuts off the part already consumed. So "a{x}b{y}" with braces yields "x"
            // and then "y", after which no start remains.
            while (str.IndexOf(start) >= 0)
            {
                // An empty start matches at position 0.
                var start_item = IsEmpty(start) 
                    ? 0 
                    : str.IndexOf(start) + (include ? 0 : start.Length);

                // An empty end yields the rest after the first start and stops; for example, " "
                // and "" on "[t head]" give "head]".
                if (IsEmpty(end))
                {
                    yield return str.Substring(start_item);
                    yield break;
                }

                // The end is searched from one character past the content start, so each yielded
                // segment has at least one character.
                var end_item = IsEmpty(end)
                    ? (str.Length - 1)
                    : str.IndexOf(end, start_item + 1);
                if (end_item < 0)
                {
                    // A missing end takes the rest of the string. The remainder then becomes empty
                    // and the loop ends.
                    end_item = str.Length;
                }
                else if (include && !IsEmpty(end))
                {
                    end_item += end.Length;
                }

                var range = end_item - start_item;
                if (range < 0)
                {
                    yield break;
                }

                yield return str.Substring(start_item, range);
                // Continues after the end marker; Math.Min keeps the cut within the string.
                str = str.Substring(Math.Min(end_item + (include ? 0 : end.Length), str.Length));
            }
        }

        [Obsolete("Используйте простой Linq")]
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
