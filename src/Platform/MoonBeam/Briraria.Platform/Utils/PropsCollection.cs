/*
 * Keeps string-keyed values as an ordered list of pairs, so insertion order is preserved and the
 * same key may appear more than once. Lookups by key are linear scans in which the first matching
 * pair wins; writing through the dictionary indexer replaces that pair in place or appends a new
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Вычитанная из json-представления коллекция параметров.
    /// </summary>
    public class PropsCollection : List<KeyValuePair<string, object>>, IDictionary
    {
        #region IDictionary implementation

        /// <summary>
        /// The key is cast to string, so a non-string key throws InvalidCastException. A missing
        /// key and a stored null both read as null.
        /// </summary>
        object IDictionary.this[object key]
        {
            get
            {
                object ret;
                TryGetValue((string)key, out ret);
                return ret;
            }
            set
            {
                // An existing key keeps its position and only its value changes; a new key goes to
                // the end.
                var pos = FindIndex(p => p.Key == (string)key);
                if (pos >= 0)
                    ReplaceValue(pos, value);
                else
                    Add(key, value);
            }
        }

        /// <summary>
        /// Получить значение как строку.
        /// </summary>
        /// <param name="key">ключ</param>
        /// <returns>Строка</returns>
        public string GetString(string key)
        {
            object thing;
            TryGetValue(key, out thing);
            // A missing key gives null; a value that is not a string throws InvalidCastException.
            return (string)thing;
        }

        /// <summary>
        /// Получить значение по ключу
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="val">Значение</param>
        /// <returns>Найден ли ключ</returns>
        public bool TryGetValue(string key, out object val)
        {
            // Scans from the start, so when Add has stored a key twice, the earlier pair is
            // returned.
            for (int i = 0; i != Count; i++)
            {
                KeyValuePair<string, object> pair = this[i];
                if (pair.Key == key)
                {
                    val = pair.Value;
                    return true;
                }
            }
            val = null;
            return false;
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public ICollection Keys
        {
            get { throw new NotImplementedException(); }
        }

        public ICollection Values
        {
            get { throw new NotImplementedException(); }
        }

        public void Add(object key, object value)
        {
            // No duplicate check: this always appends.
            this.Add(new KeyValuePair<string, object>((string)key, value));
        }

        public bool Contains(object key)
        {
            throw new NotImplementedException();
        }

        public void Remove(object key)
        {
            throw new NotImplementedException();
        }

  		/// <summary>
		/// Заменить значение по заданной позиции.
		/// </summary>
		/// <param name="pos">Позиция</param>
		/// <param name="value">Значение</param>
		public void ReplaceValue(int pos, object value)
		{
            // KeyValuePair cannot be modified, so the whole pair is rebuilt with the old key at
            // the same position.
            this[pos] = new KeyValuePair<string, object>(
                    this[pos].Key, value);
		}


        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            throw new NotImplementedException();
        }

		#endregion
    }
}
