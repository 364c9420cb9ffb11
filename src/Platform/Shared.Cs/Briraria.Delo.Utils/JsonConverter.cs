/*
 * Wraps Newtonsoft.Json for string literals, general serialization and loosely typed
 * deserialization. The static constructor replaces the process-wide JsonConvert defaults, so
 * Serialize and any other call without explicit settings use JsonEntityConverter once this class
 * is first touched. Deserialize uses its own settings with JsonInt32Converter. For object or
 * Dictionary<string, object> targets, it rebuilds nested objects as dictionaries and nested arrays
 * as ArrayList or object[] by recursion.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json.Linq;
using Briraria.Delo.Utils.Json;

namespace Briraria.Delo.Utils
{
	/// <summary>
	/// Работа с json-представлением данных.
	/// </summary>
	public class JsonConverter
	{
		#region static initialization

		/// <summary>
		/// Runs before the first use of JsonConverter and overwrites any DefaultSettings set
		/// elsewhere.
		/// </summary>
		static JsonConverter()
		{
			JsonConvert.DefaultSettings =
					() => new JsonSerializerSettings()
					{
						Converters = new[] { new JsonEntityConverter() }
					};
		}
		/// <summary>
		/// Created lazily in Deserialize; deserializeToDictionaryOrArray reads it, so it is only
		/// reached through Deserialize.
		/// </summary>
		private static JsonSerializerSettings _DeserSettings;
		#endregion

		#region Сериализация

		/// <summary>
		/// Возвращает json-представление значения src.
		/// </summary>
		/// <param name="src">Кодируемое значение</param>
		/// <returns>Полученная строка json</returns>
		public static string Encode(object src)
		{
			// Produces a JSON literal: a string comes back quoted and escaped, and Decode turns
			// such a literal back into the string.
			return Newtonsoft.Json.JsonConvert.ToString(src);
		}

		/// <summary>
		/// Восстанавливает строку из ее json-представления.
		/// </summary>
		/// <param name="src">Строка json, которая будет использована для восстановления исходного значения</param>
		/// <returns>Исходное значение</returns>
		public static string Decode(string src)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(src);
		}

		#endregion

		#region  Main convertion methods
		/// <summary>
		/// Converts obj to its JSON representation
		/// </summary>
		/// <param name="obj">Object to be converted</param>
		/// <returns>JSON representation</returns>
		public static String Serialize(Object obj)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
		}

		/// <summary>
		/// Converts JSON representation of type T into an interpretation of the type
		/// </summary>
		/// <typeparam name="T">Type of resulting object</typeparam>
		/// <param name="st">JSON representation to be converted</param>
		/// <returns>Converted object</returns>
		public static T Deserialize<T>(String st)
		{
			if (_DeserSettings == null)
			{
				_DeserSettings = new JsonSerializerSettings();
				_DeserSettings.Converters = new[] { new JsonInt32Converter() };
			}

			// Wraps a single value as a one-element array when an array type is requested: "5" for
			// int[] becomes "[5]" and yields [5].
			if (typeof(T).IsArray && !st.StartsWith("["))
				st = "[" + st + "]";
			// For Dictionary<string, object>, nested arrays become ArrayList; for object, they
			// become object[].
			bool isDict = typeof(T) == typeof(Dictionary<string, object>);
			if (typeof(T) == typeof(object) || isDict)
				return (T)deserializeToDictionaryOrArray(st, isDict);
			else
				return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(st, _DeserSettings);
		}

		private static object deserializeToDictionaryOrArray(string jo, bool useArrayList, bool isArray = false)
		{
			// Nested arrays arrive with isArray already set; otherwise the first character
			// decides.
			if (!isArray)
				isArray = jo.Substring(0, 1) == "[";
			if (!isArray)
			{
				var valuePairs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jo, _DeserSettings);
				var result = new Dictionary<string, object>();
				foreach (var pair in valuePairs)
				{
					// Nested objects and arrays are turned back into JSON text and parsed again at
					// the next level.
					if (pair.Value is JObject)
						result.Add(pair.Key, deserializeToDictionaryOrArray(pair.Value.ToString(), useArrayList));
					else if (pair.Value is JArray)
						result.Add(pair.Key, deserializeToDictionaryOrArray(pair.Value.ToString(), useArrayList, true));
					else
						result.Add(pair.Key, pair.Value);
				}
				return result;
			}
			else
			{
				var values = Newtonsoft.Json.JsonConvert.DeserializeObject<List<object>>(jo, _DeserSettings);
				var answer = new List<object>();
				foreach (var it in values)
				{
					if (it is JObject)
						answer.Add(deserializeToDictionaryOrArray(it.ToString(), useArrayList));
					else if (it is JArray)
						answer.Add(deserializeToDictionaryOrArray(it.ToString(), useArrayList, true));
					else
						answer.Add(it);
				}
				if (useArrayList)
					return new ArrayList(answer);
				return answer.ToArray();
			}
		}

		#endregion
	}

	/// <summary>
	/// Used only for reading, because CanWrite is false. An integer token is converted to Int32 for
	/// int or int? targets, and Convert.ToInt32 throws OverflowException outside the Int32 range.
	/// Other targets get the reader's raw number, and non-integer tokens go to the normal
	/// deserializer.
	/// </summary>
	class JsonInt32Converter:  Newtonsoft.Json.JsonConverter
	{
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new System.NotImplementedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Integer) 
			{
				if (objectType == typeof(int) || objectType == typeof(int?))
				{
					if (reader.Value == null) return null;
					return Convert.ToInt32(reader.Value);
				}
				else
					return reader.Value;
			}
			else
				return serializer.Deserialize(reader);
		}

		public override bool CanConvert(Type objectType)
		{
			// Including object routes untyped values through ReadJson, so integers there keep the
			// reader's own numeric type.
			return objectType == typeof(int) || objectType == typeof(long) ||
				objectType == typeof(int?) || objectType == typeof(long?) || objectType == typeof(object);
		}
	}
}
