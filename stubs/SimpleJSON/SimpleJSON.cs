// Stand-in for SimpleJSON, the old API with JSONClass (the package is not part of this project): a
// JSON tree (JSONClass objects, JSONArray arrays, JSONData values) with its own reader and writer.
// Reading a missing key gives a placeholder that equals null and, when assigned into, creates the key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>Reads one JSON value; empty text gives null, malformed text throws a FormatException.</summary>
		public static JSONNode Parse(string text)
		{
			return new JSONReader(text).ReadDocument();
		}
	}

	public abstract class JSONNode
	{
		public virtual JSONNode this[int index]
		{
			get { return null; }
		}

		public virtual JSONNode this[string key]
		{
			get { return null; }
			set { }
		}

		public virtual string Value
		{
			get { return string.Empty; }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		/// <summary>The value as an integer (a fractional number is truncated); 0 when it is not a number.</summary>
		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				{
					return i;
				}
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		public float AsFloat
		{
			get
			{
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		/// <summary>Compact JSON.</summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb, null);
			return sb.ToString();
		}

		/// <summary>Indented JSON, one member a line, every line after the first starting with prefix.</summary>
		public string ToString(string prefix)
		{
			var sb = new StringBuilder();
			Write(sb, prefix ?? string.Empty);
			return sb.ToString();
		}

		/// <summary>Writes the node; a null prefix writes compact JSON.</summary>
		internal abstract void Write(StringBuilder sb, string prefix);

		/// <summary>True for the placeholder of a missing key and for a JSON null.</summary>
		internal virtual bool IsNullLike
		{
			get { return false; }
		}

		public static implicit operator JSONNode(string value)
		{
			return value == null ? null : new JSONData(value);
		}

		public static implicit operator string(JSONNode node)
		{
			return ReferenceEquals(node, null) ? null : node.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			bool aNull = ReferenceEquals(a, null) || a.IsNullLike;
			bool bNull = ReferenceEquals(b, null) || (b is JSONNode && ((JSONNode)b).IsNullLike);
			return aNull && bNull;
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}

	/// <summary>A JSON object; keys keep the order they were added in.</summary>
	public class JSONClass : JSONNode
	{
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode node;
				return members.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
			}
			set
			{
				if (!members.ContainsKey(key))
				{
					keys.Add(key);
				}
				members[key] = value ?? new JSONData(null);
			}
		}

		public override int Count
		{
			get { return keys.Count; }
		}

		internal override void Write(StringBuilder sb, string prefix)
		{
			if (keys.Count == 0)
			{
				sb.Append("{}");
				return;
			}
			string inner = prefix == null ? null : prefix + "\t";
			sb.Append('{');
			for (int i = 0; i < keys.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(',');
				}
				if (inner != null)
				{
					sb.Append('\n').Append(inner);
				}
				WriteString(sb, keys[i]);
				sb.Append(inner != null ? ": " : ":");
				members[keys[i]].Write(sb, inner);
			}
			if (prefix != null)
			{
				sb.Append('\n').Append(prefix);
			}
			sb.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> items = new List<JSONNode>();

		/// <summary>Past the end, a placeholder that appends when assigned into.</summary>
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : new JSONLazyCreator(this, null); }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		internal void Append(JSONNode node)
		{
			items.Add(node);
		}

		internal override void Write(StringBuilder sb, string prefix)
		{
			if (items.Count == 0)
			{
				sb.Append("[]");
				return;
			}
			string inner = prefix == null ? null : prefix + "\t";
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(',');
				}
				if (inner != null)
				{
					sb.Append('\n').Append(inner);
				}
				items[i].Write(sb, inner);
			}
			if (prefix != null)
			{
				sb.Append('\n').Append(prefix);
			}
			sb.Append(']');
		}
	}

	/// <summary>A string, number, boolean or null value, kept as its text; it is written back as it was read.</summary>
	public class JSONData : JSONNode
	{
		internal enum Kind
		{
			String,
			Literal,
			Null,
		}

		private string value;
		private Kind kind;

		public JSONData(string value)
		{
			this.value = value;
			kind = value == null ? Kind.Null : Kind.String;
		}

		internal JSONData(string literal, Kind kind)
		{
			value = literal;
			this.kind = kind;
		}

		public override string Value
		{
			get { return kind == Kind.Null ? "null" : value; }
			set
			{
				this.value = value;
				kind = value == null ? Kind.Null : Kind.String;
			}
		}

		internal override bool IsNullLike
		{
			get { return kind == Kind.Null; }
		}

		internal override void Write(StringBuilder sb, string prefix)
		{
			switch (kind)
			{
				case Kind.String: WriteString(sb, value); break;
				case Kind.Literal: sb.Append(value); break;
				default: sb.Append("null"); break;
			}
		}
	}

	/// <summary>Stands for a missing member or index; assigning into it adds it to its parent.</summary>
	internal class JSONLazyCreator : JSONNode
	{
		private readonly JSONNode parent;
		private readonly string key;

		internal JSONLazyCreator(JSONNode parent, string key)
		{
			this.parent = parent;
			this.key = key;
		}

		private void Set(JSONNode node)
		{
			if (parent is JSONArray)
			{
				((JSONArray)parent).Append(node);
			}
			else
			{
				parent[key] = node;
			}
		}

		public override JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set
			{
				var created = new JSONClass();
				created[key] = value;
				Set(created);
			}
		}

		public override string Value
		{
			get { return string.Empty; }
			set { Set(new JSONData(value)); }
		}

		internal override bool IsNullLike
		{
			get { return true; }
		}

		public override string ToString()
		{
			return string.Empty;
		}

		internal override void Write(StringBuilder sb, string prefix)
		{
			sb.Append("null");
		}
	}

	internal class JSONReader
	{
		private readonly string text;
		private int pos;

		internal JSONReader(string text)
		{
			this.text = text ?? string.Empty;
		}

		internal JSONNode ReadDocument()
		{
			SkipWhitespace();
			if (pos == text.Length)
			{
				return null;
			}
			JSONNode node = ReadValue();
			SkipWhitespace();
			if (pos != text.Length)
			{
				throw Error("unexpected text after the value");
			}
			return node;
		}

		private FormatException Error(string message)
		{
			return new FormatException("JSON Parse: " + message + " at character " + pos + ".");
		}

		private void SkipWhitespace()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
			{
				pos++;
			}
		}

		private char Peek()
		{
			if (pos == text.Length)
			{
				throw Error("unexpected end of text");
			}
			return text[pos];
		}

		private void Expect(char c)
		{
			if (Peek() != c)
			{
				throw Error("expected '" + c + "'");
			}
			pos++;
		}

		private JSONNode ReadValue()
		{
			SkipWhitespace();
			char c = Peek();
			switch (c)
			{
				case '{': return ReadObject();
				case '[': return ReadArray();
				case '"': return new JSONData(ReadString());
				case 't': return ReadWord("true", JSONData.Kind.Literal);
				case 'f': return ReadWord("false", JSONData.Kind.Literal);
				case 'n': return ReadWord("null", JSONData.Kind.Null);
				default:
					if (c == '-' || (c >= '0' && c <= '9'))
					{
						return ReadNumber();
					}
					throw Error("unexpected character '" + c + "'");
			}
		}

		private JSONNode ReadObject()
		{
			var node = new JSONClass();
			Expect('{');
			SkipWhitespace();
			if (Peek() == '}')
			{
				pos++;
				return node;
			}
			while (true)
			{
				SkipWhitespace();
				string key = ReadString();
				SkipWhitespace();
				Expect(':');
				node[key] = ReadValue();
				SkipWhitespace();
				if (Peek() == ',')
				{
					pos++;
					continue;
				}
				Expect('}');
				return node;
			}
		}

		private JSONNode ReadArray()
		{
			var node = new JSONArray();
			Expect('[');
			SkipWhitespace();
			if (Peek() == ']')
			{
				pos++;
				return node;
			}
			while (true)
			{
				node.Append(ReadValue());
				SkipWhitespace();
				if (Peek() == ',')
				{
					pos++;
					continue;
				}
				Expect(']');
				return node;
			}
		}

		private string ReadString()
		{
			Expect('"');
			var sb = new StringBuilder();
			while (true)
			{
				char c = Peek();
				pos++;
				if (c == '"')
				{
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				char e = Peek();
				pos++;
				switch (e)
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						int code;
						if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							throw Error("bad \\u escape");
						}
						sb.Append((char)code);
						pos += 4;
						break;
					default:
						throw Error("bad escape '\\" + e + "'");
				}
			}
		}

		private JSONNode ReadWord(string word, JSONData.Kind kind)
		{
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
			{
				throw Error("unexpected word");
			}
			pos += word.Length;
			return new JSONData(word, kind);
		}

		private JSONNode ReadNumber()
		{
			int start = pos;
			while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
			{
				pos++;
			}
			string number = text.Substring(start, pos - start);
			double ignored;
			if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out ignored))
			{
				throw Error("bad number '" + number + "'");
			}
			return new JSONData(number, JSONData.Kind.Literal);
		}
	}
}
