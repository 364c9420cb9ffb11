/*
 * Exposes several data sources through one key-to-value lookup: a NameValueCollection, the named
 * form fields of an XmlDocument, any sequence searched by a pair of delegates (with ready-made XML
 * element and node variants), and a wrapper that renames a key before asking another lookup. The
 * delegate-based classes hold the find and value functions as public fields, and subclasses fill
 * in defaults after the base constructor has run. Every class here answers a missing key with null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Briraria.Delo.Utils
{
	/// <summary>
	/// The indexer, GetVal and GetValue all read the wrapped collection directly, so every change
	/// made to it later is visible here.
	/// </summary>
	public class RequestValues: IKVP
	{
		private NameValueCollection request;
		public RequestValues(NameValueCollection request)
		{
			this.request = request;
		}

		public object this[string key]
		{
			get { return GetVal(key); }
		}

		public object GetVal(string key)
		{
			return request[key];
		}

		public object GetValue(string key)
		{
			return request[key];
		}
	}

	public class InputValues: IKVP
	{
		/// <summary>
		/// Maps each field's name attribute to its value as captured in the constructor; later
		/// edits to the XmlDocument are not reflected.
		/// </summary>
		Dictionary<string, string> inps = new Dictionary<string, string>();
		public InputValues(XmlDocument form)
		{
			// Visits every input, then every textarea, then every select in document order.
			foreach (XmlElement inp in form.GetElementsByTagName("input").OfType<XmlElement>()
						.Union(form.GetElementsByTagName("textarea").OfType<XmlElement>())
						.Union(form.GetElementsByTagName("select").OfType<XmlElement>())
						)
			{
				// An element without a type attribute yields null here, which is not "button", so
				// it is kept.
				if (inp.Attributes["type"]?.Value != "button")
				{
					string inpName = inp.GetAttribute("name");
					// A missing name attribute gives the key "", so a second unnamed field also
					// hits this duplicate check and throws.
					if (inps.ContainsKey(inpName))
						throw new Exception("Повторно встречается элемнт с атрибутом name=" + inpName);
					// A textarea gives its inner text, a select gives the value of its first
					// option carrying a selected attribute (null when none has one), and anything
					// else gives its value attribute ("" when absent).
					inps.Add(inpName, inp.Name == "textarea" ? inp.InnerText
						: inp.Name == "select" ? inp.GetElementsByTagName("option").OfType<XmlElement>().FirstOrDefault(o => o.HasAttribute("selected"))?.GetAttribute("value")
						: inp.GetAttribute("value"));
				}
			}
		}

		public object GetValue(string key)
		{
			return this[key];
		}

		public object this[string key]
		{
			get 
			{
				string result;
				if(inps.TryGetValue(key, out result))
					return result;
				return null;
			}
		}
	}

	/// <summary>
	/// Инкапсулирует значение тегов вида <name>Value</name> или <name value='Value'/> или любой другой схемы получения значения по имени.
	/// </summary>
	/// <remarks>
	/// Инкапсуляция набора объектов, в котором каждый является контейнером для значения,
	/// идентифицируемого ключом.
	/// Способ поиска элемента по ключу и способ получения его значения задаются
	/// при конструировании объекта.
	/// На данный момент коллекция это конечный набор элементов (а не, к примеру, дерево)
	/// </remarks>
	public abstract class NVCollection<T>: IKVP
	{
		/// <summary>
		/// Enumerated again on every lookup, so a lazy sequence is re-evaluated each time.
		/// </summary>
		IEnumerable<T> coll;
		public Func<T, string, bool> find;
		public Func<T, object> value;

		public NVCollection(
			IEnumerable<T> coll,
			Func<T, string, bool> find,
			Func<T, object> value)
		{
			this.coll = coll;
			this.find = find;
			this.value = value;
		}

		#region IKVP Members

		public object GetValue(string key)
		{
			// Only the first element accepted by find is used; later matches with the same key are
			// reached through GetValueAt.
			var pair = coll.FirstOrDefault((a) => find(a, key));
			if (null == pair)
				return null;
			return value(pair);
		}

		public object GetValueAt(string key, int index)
		{
			// The index counts only matching elements from zero: with three elements named "a",
			// index 2 gives the third and index 3 gives null. The index must not be negative.
			var fnd = coll.Where( (a) => find(a, key));
			if (fnd.Count() <= index)
				return null;
			return value(fnd.ElementAt(index));
		}

		public bool Contains(string key)
		{
			// A found element whose value function returns null counts as absent here.
			return GetValue(key) != null;
		}

		public bool Contains(string key, int index)
		{
			return GetValueAt(key, index) != null;
		}

		public object this[string key]
		{
			get { return GetValue(key); }
		}
		#endregion
	}

	public class XmlKVP: NVCollection<XmlElement>
	{
		public string NameAttr {get; set;}
		public string ValAttr { get; set; }

		public XmlKVP(
			XmlElement[] pairs,
			Func<XmlElement, string, bool> find = null,
			Func<XmlElement, object> value = null)
			: base(pairs, find, value)
		{
			// NameAttr is read inside the default find at call time, so changing it later changes
			// which elements match. A null ValAttr makes the default value the inner text.
			NameAttr = "name";
			if (find == null)
				this.find = (el, key) => el.GetAttribute(NameAttr) == key;
			if (value == null)
				this.value = el => ValAttr == null ? el.InnerText : el.GetAttribute(ValAttr);
		}
	}

	public class XmlNodeKVP : NVCollection<XmlNode>
	{
		public XmlNodeKVP(
			XmlNode[] pairs,
			Func<XmlNode, string, bool> find = null,
			Func<XmlNode, object> value = null)
			: base(pairs, find, value)
		{
			// By default a node matches on LocalName, ignoring any prefix, and yields Value for
			// attribute and text nodes or InnerText where Value is null, as for elements.
			this.find = find ?? DefaultFind;
			this.value = value ?? DefaultValue;
		}

		private bool DefaultFind(XmlNode node, string key)
		{
			return node.LocalName == key;
		}

		private object DefaultValue(XmlNode node)
		{
			return node.Value ?? node.InnerText;
		}
	}
	/// <summary>
	/// Представляет любое значение в виде key=value.
	/// Позволяет делать синонимы для key
	/// </summary>
	public class SynonymsKVP : IKVP
	{
		private IKVP baseKVP;
		private Func<string, string> synonym;

		public SynonymsKVP(IKVP baseKVP, Func<string, string> synonym)
		{
			this.synonym = synonym;
			this.baseKVP = baseKVP;
		}

		public object this[string key]
		{
			get { return GetValue(key); }
		}

		#region IKVP Members

		public object GetValue(string key)
		{
			// A null or empty synonym ends the lookup with null without consulting the wrapped
			// lookup; any other result is looked up in place of the original key.
			key = synonym(key);
			if (!string.IsNullOrEmpty(key))
				return baseKVP[key];
			return null;
		}
		#endregion
	}
}
