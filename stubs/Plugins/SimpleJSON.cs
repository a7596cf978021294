// Stand-in for the SimpleJSON script package: JSON.Parse and JSONNode, parsing handed to System.Text.Json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	/// <summary>
	/// Parses with System.Text.Json and wraps each node read-only, unlike the SimpleJSON package,
	/// which has its own parser and writable nodes; Value gives strings unquoted and other scalars
	/// as JSON text, and the numeric getters give 0 when that text does not parse.
	/// </summary>
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode(JsonNode.Parse(aJSON));
		}
	}

	//缺少的键或下标给出空节点: Count 0, Value "", AsInt 0
	public class JSONNode
	{
		private readonly JsonNode node;

		internal JSONNode(JsonNode aNode)
		{
			node = aNode;
		}

		public JSONNode this[string aKey]
		{
			get
			{
				JsonNode item = null;
				if (node is JsonObject obj)
					obj.TryGetPropertyValue(aKey, out item);
				return new JSONNode(item);
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				JsonArray array = node as JsonArray;
				return new JSONNode(array != null && aIndex >= 0 && aIndex < array.Count ? array[aIndex] : null);
			}
		}

		public int Count
		{
			get
			{
				if (node is JsonArray array)
					return array.Count;
				if (node is JsonObject obj)
					return obj.Count;
				return 0;
			}
		}

		public string Value
		{
			get
			{
				if (!(node is JsonValue))
					return "";
				switch (node.GetValueKind())
				{
					case JsonValueKind.String:
						return node.GetValue<string>();
					case JsonValueKind.True:
						return "true";
					case JsonValueKind.False:
						return "false";
					default:
						return node.ToJsonString();
				}
			}
		}

		//数字也可能以字符串形式给出 ("12")
		public int AsInt
		{
			get { return (int)AsDouble; }
		}

		public float AsFloat
		{
			get { return (float)AsDouble; }
		}

		private double AsDouble
		{
			get
			{
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
			}
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}
	}
}
