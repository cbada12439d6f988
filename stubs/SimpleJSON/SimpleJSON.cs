// Stand-in for SimpleJSON, the old API with JSONClass (the package is not part of this project): a
// JSON tree (JSONClass objects, JSONArray arrays, text/literal/null values) with its own reader and
// writer. Reading a missing key gives the read-only null value, which compares equal to null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>Reads one JSON value; blank text gives null, malformed text throws a FormatException.</summary>
		public static JSONNode Parse(string text)
		{
			return new JSONParser(text ?? string.Empty).ParseDocument();
		}
	}

	public abstract class JSONNode
	{
		/// <summary>A member of an object; anything else has no members and gives the null value.</summary>
		public virtual JSONNode this[string key]
		{
			get { return JSONNull.Instance; }
			set { throw new InvalidOperationException("Only a JSON object has members to set."); }
		}

		/// <summary>The text of a string, number or boolean; empty for null, objects and arrays.</summary>
		public virtual string Value
		{
			get { return string.Empty; }
		}

		/// <summary>The value as an integer (a fractional number is truncated); 0 when it is not a number.</summary>
		public int AsInt
		{
			get
			{
				double number = ToDouble();
				return double.IsNaN(number) ? 0 : (int)number;
			}
		}

		/// <summary>The value as a float; 0 when it is not a number.</summary>
		public float AsFloat
		{
			get
			{
				double number = ToDouble();
				return double.IsNaN(number) ? 0f : (float)number;
			}
		}

		/// <summary>Indented JSON: each member or element on its own line, indented one tab deeper than prefix.</summary>
		public string ToString(string prefix)
		{
			var output = new StringBuilder();
			WriteTo(output, prefix ?? string.Empty);
			return output.ToString();
		}

		internal abstract void WriteTo(StringBuilder output, string indent);

		private double ToDouble()
		{
			double number;
			return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : double.NaN;
		}

		private static bool IsNothing(JSONNode node)
		{
			return node is null || node is JSONNull;
		}

		public static implicit operator JSONNode(string text)
		{
			return text == null ? JSONNull.Instance : new JSONValue(text, true);
		}

		/// <summary>The null value (a missing key or a JSON null) and a null reference are equal; other nodes by identity.</summary>
		public static bool operator ==(JSONNode a, JSONNode b)
		{
			return IsNothing(a) ? IsNothing(b) : ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, JSONNode b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj == null ? IsNothing(this) : obj is JSONNode && this == (JSONNode)obj;
		}

		public override int GetHashCode()
		{
			return IsNothing(this) ? 0 : RuntimeHelpers.GetHashCode(this);
		}
	}

	/// <summary>A JSON object; members keep the order they were first set in.</summary>
	public class JSONClass : JSONNode
	{
		private readonly List<string> order = new List<string>();
		private readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode member;
				return members.TryGetValue(key, out member) ? member : JSONNull.Instance;
			}
			set
			{
				if (!members.ContainsKey(key))
				{
					order.Add(key);
				}
				members[key] = value ?? JSONNull.Instance;
			}
		}

		internal override void WriteTo(StringBuilder output, string indent)
		{
			if (order.Count == 0)
			{
				output.Append("{}");
				return;
			}
			string inner = indent + "\t";
			output.Append('{');
			for (int i = 0; i < order.Count; i++)
			{
				output.Append(i == 0 ? "\n" : ",\n").Append(inner);
				JSONValue.WriteQuoted(output, order[i]);
				output.Append(": ");
				members[order[i]].WriteTo(output, inner);
			}
			output.Append('\n').Append(indent).Append('}');
		}
	}

	/// <summary>A JSON array.</summary>
	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> elements = new List<JSONNode>();

		public int Count
		{
			get { return elements.Count; }
		}

		public JSONNode this[int index]
		{
			get { return elements[index]; }
		}

		internal void Add(JSONNode element)
		{
			elements.Add(element);
		}

		internal override void WriteTo(StringBuilder output, string indent)
		{
			if (elements.Count == 0)
			{
				output.Append("[]");
				return;
			}
			string inner = indent + "\t";
			output.Append('[');
			for (int i = 0; i < elements.Count; i++)
			{
				output.Append(i == 0 ? "\n" : ",\n").Append(inner);
				elements[i].WriteTo(output, inner);
			}
			output.Append('\n').Append(indent).Append(']');
		}
	}

	/// <summary>A string (written quoted) or a number or boolean (written as read).</summary>
	internal sealed class JSONValue : JSONNode
	{
		private readonly string text;
		private readonly bool quoted;

		internal JSONValue(string text, bool quoted)
		{
			this.text = text;
			this.quoted = quoted;
		}

		public override string Value
		{
			get { return text; }
		}

		internal override void WriteTo(StringBuilder output, string indent)
		{
			if (quoted)
			{
				WriteQuoted(output, text);
			}
			else
			{
				output.Append(text);
			}
		}

		internal static void WriteQuoted(StringBuilder output, string text)
		{
			output.Append('"');
			foreach (char c in text)
			{
				if (c == '"' || c == '\\')
				{
					output.Append('\\').Append(c);
				}
				else if (c == '\n')
				{
					output.Append("\\n");
				}
				else if (c == '\r')
				{
					output.Append("\\r");
				}
				else if (c == '\t')
				{
					output.Append("\\t");
				}
				else if (c < ' ')
				{
					output.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
				}
				else
				{
					output.Append(c);
				}
			}
			output.Append('"');
		}
	}

	/// <summary>JSON null, also given for a missing key; it cannot be assigned into.</summary>
	internal sealed class JSONNull : JSONNode
	{
		internal static readonly JSONNull Instance = new JSONNull();

		private JSONNull()
		{
		}

		internal override void WriteTo(StringBuilder output, string indent)
		{
			output.Append("null");
		}
	}

	/// <summary>Reads JSON text (RFC 8259) into JSON nodes.</summary>
	internal sealed class JSONParser
	{
		private readonly string text;
		private int at;

		internal JSONParser(string text)
		{
			this.text = text;
		}

		internal JSONNode ParseDocument()
		{
			SkipSpace();
			if (at == text.Length)
			{
				return null;
			}
			JSONNode root = ParseValue();
			SkipSpace();
			if (at < text.Length)
			{
				throw Fail("text after the value");
			}
			return root;
		}

		private JSONNode ParseValue()
		{
			SkipSpace();
			if (at == text.Length)
			{
				throw Fail("end of text where a value was expected");
			}
			char c = text[at];
			if (c == '{')
			{
				return ParseObject();
			}
			if (c == '[')
			{
				return ParseArray();
			}
			if (c == '"')
			{
				return new JSONValue(ParseString(), true);
			}
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				return new JSONValue(ParseNumber(), false);
			}
			if (TryWord("true"))
			{
				return new JSONValue("true", false);
			}
			if (TryWord("false"))
			{
				return new JSONValue("false", false);
			}
			if (TryWord("null"))
			{
				return JSONNull.Instance;
			}
			throw Fail("unexpected character '" + c + "'");
		}

		private JSONClass ParseObject()
		{
			var result = new JSONClass();
			at++;
			SkipSpace();
			if (TryChar('}'))
			{
				return result;
			}
			do
			{
				SkipSpace();
				if (at == text.Length || text[at] != '"')
				{
					throw Fail("a member name was expected");
				}
				string key = ParseString();
				SkipSpace();
				Require(':');
				result[key] = ParseValue();
				SkipSpace();
			}
			while (TryChar(','));
			Require('}');
			return result;
		}

		private JSONArray ParseArray()
		{
			var result = new JSONArray();
			at++;
			SkipSpace();
			if (TryChar(']'))
			{
				return result;
			}
			do
			{
				result.Add(ParseValue());
				SkipSpace();
			}
			while (TryChar(','));
			Require(']');
			return result;
		}

		/// <summary>Reads a quoted string at the cursor and gives its unescaped contents.</summary>
		private string ParseString()
		{
			at++;
			var result = new StringBuilder();
			while (true)
			{
				if (at == text.Length)
				{
					throw Fail("unterminated string");
				}
				char c = text[at++];
				if (c == '"')
				{
					return result.ToString();
				}
				if (c < ' ')
				{
					throw Fail("control character in a string");
				}
				if (c != '\\')
				{
					result.Append(c);
					continue;
				}
				if (at == text.Length)
				{
					throw Fail("unterminated string");
				}
				char escape = text[at++];
				int simple = "\"\\/bfnrt".IndexOf(escape);
				if (simple >= 0)
				{
					result.Append("\"\\/\b\f\n\r\t"[simple]);
				}
				else if (escape == 'u')
				{
					int code;
					if (at + 4 > text.Length || !int.TryParse(text.AsSpan(at, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
					{
						throw Fail("\\u needs four hex digits");
					}
					result.Append((char)code);
					at += 4;
				}
				else
				{
					throw Fail("unknown escape \\" + escape);
				}
			}
		}

		/// <summary>Checks the number grammar (-, integer part, fraction, exponent) and gives its text.</summary>
		private string ParseNumber()
		{
			int start = at;
			TryChar('-');
			if (!TryChar('0') && SkipDigits() == 0)
			{
				throw Fail("a digit was expected");
			}
			if (TryChar('.') && SkipDigits() == 0)
			{
				throw Fail("a digit was expected after '.'");
			}
			if (TryChar('e') || TryChar('E'))
			{
				if (!TryChar('+'))
				{
					TryChar('-');
				}
				if (SkipDigits() == 0)
				{
					throw Fail("a digit was expected in the exponent");
				}
			}
			return text.Substring(start, at - start);
		}

		private int SkipDigits()
		{
			int start = at;
			while (at < text.Length && text[at] >= '0' && text[at] <= '9')
			{
				at++;
			}
			return at - start;
		}

		private void SkipSpace()
		{
			while (at < text.Length && (text[at] == ' ' || text[at] == '\t' || text[at] == '\n' || text[at] == '\r'))
			{
				at++;
			}
		}

		private bool TryChar(char c)
		{
			if (at < text.Length && text[at] == c)
			{
				at++;
				return true;
			}
			return false;
		}

		private bool TryWord(string word)
		{
			if (string.CompareOrdinal(text, at, word, 0, word.Length) != 0)
			{
				return false;
			}
			at += word.Length;
			return true;
		}

		private void Require(char c)
		{
			if (!TryChar(c))
			{
				throw Fail("'" + c + "' was expected");
			}
		}

		private FormatException Fail(string problem)
		{
			return new FormatException("JSON: " + problem + " at character " + at + ".");
		}
	}
}
