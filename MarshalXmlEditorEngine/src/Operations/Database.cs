/*
 * Runs an SQL statement over ODBC for one XML node. Values picked by the configured XPaths are
 * bound as statement parameters. When a result node name is set, the results are written back into
 * the XML, either as one new element per row with a column per attribute, or as a single attribute
 * holding the first value. Load and Save keep the settings as attributes, with the input XPaths
 * stored as input0, input1 and so on. Column names pass through NodeName, which caches valid and
 * unique XML names in _names, and every value passes through ValueAsString before it is written.
 */
using System.Collections.Generic;
using System.Xml;
using System.Data.Odbc;
using System.ComponentModel;
using System;
using System.Globalization;

namespace Marshal.XmlEditor.Engine.Operations
{
	public class Database : Operation
	{

		#region Public data members

		public enum EDbAPI
		{
			ODBC
		}

		public enum EResultType
		{
			Element,
			Attribute
		}

		/// <summary>
		/// Wraps a single XPath expression so the list can be edited as objects, and ToString
		/// returns the expression itself.
		/// </summary>
		public class XPath
		{
			public string xpath { get; set; }

			public override string ToString()
			{
				return xpath;
			}

			public XPath()
			{
				xpath = String.Empty;
			}

			public XPath(string xp)
			{
				xpath = xp;
			}
		}

		/// <summary>
		/// Lets a property grid edit the XPath list as plain text, where only the first entry is
		/// visible. ConvertTo shows the first expression, or an empty string when the list is
		/// empty. ConvertFrom replaces or adds the first entry, or removes it when the text is
		/// empty. For example, with [a, b], the input "c" gives [c, b] and the input "" gives [b].
		/// </summary>
		public class XPathPropertyConverter : StringConverter
		{
			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
			{
				if ((value != null) && (value is List<XPath>))
				{
					if ((value as List<XPath>).Count > 0)
						return (value as List<XPath>)[0].ToString();
					else
						return String.Empty;
				}

				return base.ConvertTo(context, culture, value, destinationType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
			{
				// Works on a new list copied from the edited Database instance, so
				// context.Instance must be a Database. The returned list then reaches the object
				// through the xpaths setter.
				var collection = new List<XPath>((context.Instance as Database).xpaths);

				if ((value != null) && (value is string) && ((value as string) != String.Empty))
				{
					if (collection.Count > 0)
						collection[0] = new XPath(value as string);
					else
						collection.Add(new XPath(value as string));
				}
				else if (collection.Count > 0)
					collection.RemoveAt(0);

				return collection;
			}
		}

		[Description("Information needed to connect to a database.")]
		[DisplayName("Connection")]
		[Category("Database")]
		public string connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		[Category("Database")]
		[DisplayName("Statement")]
		[Description("Database statement (SQL) to execute.")]
		public string statment
		{
			get { return _statement; }
			set { _statement = value; }
		}

		[Category("Database")]
		[Description("XPaths for getting statement arguments from XML.")]
		[TypeConverter(typeof(XPathPropertyConverter))]
		[DisplayName("Input xpaths")]
		public List<XPath> xpaths
		{
			get { return _xpaths; }
			set { _xpaths = value; }
		}

		[Category("Database")]
		[DisplayName("Output node")]
		[Description("Name of element (or attribute) to which the result is written. If empty, no results are saved to XML.")]
		public string resultNode
		{
			get { return _resultNode; }
			set { _resultNode = value; }
		}


		[Category("Database")]
		[Description("Type of result node. If Attribute, only the first value returned by the database is written.")]
		[DisplayName("Output type")]
		public EResultType resultType
		{
			get { return _resultType; }
			set { _resultType = value; }
		}

		#endregion

		#region Operation interface

		/// <summary>
		/// Opens a new connection and command on every call, and disposes both before returning.
		/// The parameters are named p0, p1 and so on in xpaths order. ODBC binds parameters by
		/// position, so that order must match the order of the placeholders in the statement.
		/// </summary>
		protected override List<XmlNode> Perform(XmlNode node, Document document)
		{
			var res = new List<XmlNode>();
			using (var conn = new OdbcConnection(_connection))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = _statement;
					int i = 0;
					foreach (var x in xpaths)
					{
						cmd.Parameters.Add("p" + i.ToString(), OdbcType.NVarChar);
						// Evaluates the XPath relative to the current node with the document's
						// namespace manager. No match binds DBNull. An element binds its
						// InnerText, which includes all descendant text. Any other node binds its
						// Value.
						var pNode = node.SelectSingleNode(x.xpath, document.Manager);
						if (pNode == null)
							cmd.Parameters["p" + i.ToString()].Value = DBNull.Value;
						else if (pNode is XmlElement)
							cmd.Parameters["p" + i.ToString()].Value = (pNode as XmlElement).InnerText;
						else
							cmd.Parameters["p" + i.ToString()].Value = pNode.Value;
						i++;
					}

					// With no result node set, the statement runs as a non-query and the input
					// node itself is returned, so later operations keep working on it.
					if (!String.IsNullOrEmpty(_resultNode))
					{
						// Attributes can't hold children, so results for an attribute go onto its
						// owning element.
						var resNode = node is XmlAttribute ? (node as XmlAttribute).OwnerElement : node;
						if (_resultType == EResultType.Element)
						{
							using (var reader = cmd.ExecuteReader())
							{
								while (reader.Read())
								{
									// Each row becomes one element in the namespace of the target
									// node. Each column becomes an attribute, so columns "Order
									// Id"=5 and "Name"="x" give attributes Order_Id="5" and
									// Name="x". When the query returns no rows, nothing is added,
									// the document is not marked, and an empty list is returned.
									var el = document.Doc.CreateElement(_resultNode, resNode.NamespaceURI);
									for (int j = 0; j < reader.FieldCount; j++)
									{
										var attr = document.Doc.CreateAttribute(NodeName(reader.GetName(j)));
										attr.Value = ValueAsString(reader.GetValue(j));
										el.Attributes.Append(attr);
									}
									resNode.AppendChild(el);
									document.MarkAsModified();
									res.Add(el);
								}
							}
						}
						else
						{
							// ExecuteScalar yields the first column of the first row, and
							// ValueAsString turns a missing or NULL value into "". Appending an
							// attribute whose name is already present replaces the old attribute.
							var attr = document.Doc.CreateAttribute(_resultNode);
							attr.Value = ValueAsString(cmd.ExecuteScalar());
							resNode.Attributes.Append(attr);
							document.MarkAsModified();
							res.Add(attr);
						}
					}
					else
					{
						cmd.ExecuteNonQuery();
						res.Add(node);
					}
				}
			}
			return res;
		}

		#endregion

		/// <summary>
		/// Maps raw column names to the XML names made for them. The map lives as long as the
		/// instance, so a column keeps the same attribute name across Perform calls.
		/// </summary>
		readonly Dictionary<string, string> _names = new Dictionary<string, string>();

		/// <summary>
		/// Read and written by Load and Save. ODBC is the only value EDbAPI defines.
		/// </summary>
		Database.EDbAPI _dbAPI;
		string _connection = String.Empty;
		string _statement = String.Empty;
		Database.EResultType _resultType;
		List<Database.XPath> _xpaths = new List<Database.XPath>();
		string _resultNode = String.Empty;


		public override void Load(XmlNode node)
		{
			// The api attribute must be present and name an EDbAPI value, with case ignored. Every
			// other setting is optional and keeps its current value when absent.
			_dbAPI = (EDbAPI)Enum.Parse(typeof(EDbAPI), node.Attributes["api"].Value, true);
			if (node.Attributes["connection"] != null)
				_connection = node.Attributes["connection"].Value;
			if (node.Attributes["statement"] != null)
				_statement = node.Attributes["statement"].Value;
			if (node.Attributes["result"] != null)
				_resultNode = node.Attributes["result"].Value;
			if (node.Attributes["resultType"] != null)
				_resultType = (EResultType)Enum.Parse(typeof(EResultType), node.Attributes["resultType"].Value, true);

			// Reads input0, input1 and so on until the first missing index. With input0 and input2
			// present, only input0 is loaded. Each loaded XPath is appended to the current list.
			var i = 0;
			while (node.Attributes["input" + i.ToString()] != null)
				xpaths.Add(new XPath(node.Attributes["input" + (i++).ToString()].Value));

			base.Load(node);
		}

		public override void Save(XmlWriter writer)
		{
			// Writes the same attribute names that Load reads, including resultType and every
			// input XPath in list order.
			writer.WriteStartElement("Database", configNamespaceUri);
			writer.WriteAttributeString("api", _dbAPI.ToString());
			writer.WriteAttributeString("connection", _connection ?? String.Empty);
			writer.WriteAttributeString("statement", _statement ?? String.Empty);
			writer.WriteAttributeString("result", _resultNode ?? String.Empty);
			writer.WriteAttributeString("resultType", _resultType.ToString());
			var i = 0;
			foreach (var x in _xpaths)
				writer.WriteAttributeString("input" + (i++).ToString(), x.xpath);
			base.Save(writer);
			writer.WriteEndElement();
		}

		public override string ToString()
		{
			return "Database " + (_statement ?? String.Empty);
		}

		/// <summary>
		/// Computes a name only on the first sight of a column name and returns the cached name
		/// afterwards.
		/// </summary>
		string NodeName(string name)
		{
			if (!_names.ContainsKey(name))
				_names.Add(name, MakeValidUniqueName(name));
			return _names[name];
		}

		#region Private methods

		/// <summary>
		/// An empty or null name becomes "_". An invalid first character becomes '_', and so does
		/// every later invalid character. If the result is already used by another column, the
		/// smallest free number from 1 upward is appended. For example, "1st col" gives "_st_col",
		/// and then "2st col" also gives "_st_col", which becomes "_st_col1".
		/// </summary>
		string MakeValidUniqueName(string name)
		{
			if (String.IsNullOrEmpty(name))
				name = "_";

			char[] ch = name.ToCharArray();
			if (!ValidNameStartChar(ch[0]))
				ch[0] = '_';

			for (int i = 1; i < ch.Length; i++)
			{
				if (!ValidNameChar(ch[i]))
					ch[i] = '_';
			}

			name = new string(ch);

			if (_names.ContainsValue(name))
			{
				int n = 1;
				while (_names.ContainsValue(name + n.ToString()))
					n++;
				name += n.ToString();
			}

			return name;
		}

		/// <summary>
		/// Accepts ASCII letters, underscore and the listed Unicode ranges. The colon is not
		/// accepted, so generated names never carry a namespace prefix.
		/// </summary>
		static bool ValidNameStartChar(int c)
		{
			if (c.CompareTo('A') >= 0 && c.CompareTo('Z') <= 0)
				return true;

			if (c.CompareTo('a') >= 0 && c.CompareTo('z') <= 0)
				return true;

			if (c.CompareTo('_') == 0)
				return true;

			if (
				(c >= 0XC0 && c <= 0XD6) ||
				(c >= 0XD8 && c <= 0XF6) ||
				(c >= 0XF8 && c <= 0X2FF) ||
				(c >= 0X370 && c <= 0X37D) ||
				(c >= 0X37F && c <= 0X1FFF) ||
				(c >= 0X200C && c <= 0X200D) ||
				(c >= 0X2070 && c <= 0X218F) ||
				(c >= 0X2C00 && c <= 0X2FEF) ||
				(c >= 0X3001 && c <= 0XD7FF) ||
				(c >= 0XF900 && c <= 0XFDCF) ||
				(c >= 0XFDF0 && c <= 0XFFFD) ||
				(c >= 0X10000 && c <= 0XEFFFF))
				return true;

			return false;
		}

		/// <summary>
		/// Adds hyphen, dot, digits, middle dot and the two combining ranges to the characters a
		/// name may start with.
		/// </summary>
		static bool ValidNameChar(int c)
		{
			if (ValidNameStartChar(c))
				return true;

			if (c.CompareTo('-') == 0)
				return true;

			if (c.CompareTo('.') == 0)
				return true;

			if (c.CompareTo('0') >= 0 && c.CompareTo('9') <= 0)
				return true;

			if (c == 0XB7 || (c >= 0X0300 && c <= 0X036F) || (c >= 0X203F && c <= 0X2040))
				return true;

			return false;
		}

		/// <summary>
		/// Converts an object to a string (adhering to the XmlNS specification).
		/// </summary>
		string ValueAsString(object value)
		{
			// Null and DBNull become "". Byte arrays become Base64, and bool becomes "true" or
			// "false". Float, double and decimal use the invariant culture, so the decimal
			// separator is always '.'. DateTime uses the "s" pattern yyyy-MM-ddTHH:mm:ss, and any
			// other type uses its ToString.
			Type type = value != null ? value.GetType() : typeof(DBNull);
			string str = "";
			if (type == typeof(DBNull) || value == null) str = "";
			else if (type == typeof(byte[])) str = Convert.ToBase64String((byte[])value);
			else if (type == typeof(bool)) str = value.ToString().ToLower();
			else if (type == typeof(float)) str = ((float)value).ToString(CultureInfo.InvariantCulture);
			else if (type == typeof(double)) str = ((double)value).ToString(CultureInfo.InvariantCulture);
			else if (type == typeof(decimal)) str = ((decimal)value).ToString(CultureInfo.InvariantCulture);
			else if (type == typeof(DateTime)) str = ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
			else if (type == typeof(Guid)) str = value.ToString();
			else str = value.ToString();
			// Characters XML can't hold are dropped, not replaced, so the stored text may be
			// shorter than the database value.
			return CleanInvalidXmlChars(str);
		}
		/// <summary>
		/// Removes any unusual unicode characters that can't be encoded into XML
		/// </summary>
		static string CleanInvalidXmlChars(string text)
		{
			// From xml spec valid chars: 
			// #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
			// A string holds the last range as surrogate pairs: only unpaired surrogates are removed.
			string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
			return System.Text.RegularExpressions.Regex.Replace(text, re, "");
		}

		#endregion

	}
}
