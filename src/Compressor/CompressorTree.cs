using System.Collections.Generic;
using System.Text;

namespace Compressor
{
	/// <summary>
	/// Huffman code built from the character frequencies of a text. Server and clients build from the
	/// same text, so that the packets of one decode on the other.
	/// </summary>
	public class CompressorTree
	{
		// Ends every packet, so that the padding bits of the last byte decode to nothing.
		const char end = '\0';

		class Node
		{
			public char symbol;
			public int count;
			public Node left;
			public Node right;
		}

		Node root;
		Dictionary<char, string> codes;

		public void Build(string text)
		{
			SortedDictionary<char, int> counts = new SortedDictionary<char, int>();
			counts[end] = 1;
			foreach (char c in text)
			{
				int n;
				counts.TryGetValue(c, out n);
				counts[c] = n + 1;
			}
			List<Node> nodes = new List<Node>();
			foreach (KeyValuePair<char, int> pair in counts)
			{
				nodes.Add(new Node { symbol = pair.Key, count = pair.Value });
			}
			// The two rarest are joined, the earliest first on a tie, so every build gives the same code.
			while (nodes.Count > 1)
			{
				Node a = TakeRarest(nodes);
				Node b = TakeRarest(nodes);
				nodes.Add(new Node { count = a.count + b.count, left = a, right = b });
			}
			root = nodes[0];
			codes = new Dictionary<char, string>();
			AddCodes(root, string.Empty);
		}

		static Node TakeRarest(List<Node> nodes)
		{
			int best = 0;
			for (int i = 1; i < nodes.Count; i++)
			{
				if (nodes[i].count < nodes[best].count) best = i;
			}
			Node node = nodes[best];
			nodes.RemoveAt(best);
			return node;
		}

		void AddCodes(Node node, string code)
		{
			if (node.left == null)
			{
				codes[node.symbol] = code;
				return;
			}
			AddCodes(node.left, code + "0");
			AddCodes(node.right, code + "1");
		}

		// Characters that the text does not hold have no code and are left out.
		public byte[] EncodeToBytes(string data)
		{
			StringBuilder bits = new StringBuilder();
			foreach (char c in data)
			{
				string code;
				if (codes.TryGetValue(c, out code)) bits.Append(code);
			}
			bits.Append(codes[end]);
			byte[] bytes = new byte[(bits.Length + 7) / 8];
			for (int i = 0; i < bits.Length; i++)
			{
				if (bits[i] == '1') bytes[i / 8] |= (byte)(0x80 >> (i % 8));
			}
			return bytes;
		}

		public string DecodeFromBytes(byte[] data, int length)
		{
			StringBuilder text = new StringBuilder();
			Node node = root;
			for (int i = 0; i < length * 8; i++)
			{
				node = (data[i / 8] & (0x80 >> (i % 8))) != 0 ? node.right : node.left;
				if (node.left != null) continue;
				if (node.symbol == end) break;
				text.Append(node.symbol);
				node = root;
			}
			return text.ToString();
		}
	}
}
