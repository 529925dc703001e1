// Stand-in for the shared dictionary library (see the README): the table of paths and values
// that the server holds and every client mirrors, its pattern matching, and the wire format.
namespace GroupLab.Networking.Internals
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Paths and values, each value a string or a Map. A pattern is a path where "?" stands for
	/// one segment and "*" for any run of characters; "PATTERN|value is X" also asks the value
	/// to be the string X. Entries keep the order their paths were first set in.
	/// </summary>
	public class Dictionary
	{
		private const string ValueIs = "|value is ";
		private OrderedDictionary entries = new OrderedDictionary();
		private static Hashtable regexes = new Hashtable(); // Pattern to the Regex it stands for

		[Serializable]
		public class Entry
		{
			private string path;
			private object value;

			public Entry(string path, object value)
			{
				this.path = path;
				this.value = value;
			}

			public string Path
			{
				get { return path; }
			}

			public object Value
			{
				get { return value; }
			}
		}

		/// <summary>
		/// Setting null removes the path.
		/// </summary>
		public object this[string path]
		{
			get { lock (entries) return entries[path]; }
			set
			{
				lock (entries)
				{
					if (value == null)
						entries.Remove(path);
					else
						entries[path] = value;
				}
			}
		}

		public void Clear()
		{
			lock (entries) entries.Clear();
		}

		/// <summary>
		/// A copy of every entry that matches the pattern, oldest first.
		/// </summary>
		public ArrayList Match(string pattern)
		{
			ArrayList found = new ArrayList();
			lock (entries)
				foreach (DictionaryEntry e in entries)
					if (Matches(pattern, (string)e.Key, e.Value))
						found.Add(new Entry((string)e.Key, e.Value));
			return found;
		}

		public static bool IsPattern(string path)
		{
			return path.IndexOfAny(new char[] {'?', '*'}) >= 0;
		}

		public static bool Matches(string pattern, string path, object value)
		{
			if (value == null)
				return false;
			int valueIs = pattern.IndexOf(ValueIs);
			if (valueIs >= 0)
			{
				if (!pattern.Substring(valueIs + ValueIs.Length).Equals(value))
					return false;
				pattern = pattern.Substring(0, valueIs);
			}
			lock (regexes)
			{
				if (!regexes.Contains(pattern))
				{
					StringBuilder regex = new StringBuilder("^");
					foreach (char c in pattern)
						if (c == '?')
							regex.Append("[^/]+");
						else if (c == '*')
							regex.Append(".*");
						else
							regex.Append(Regex.Escape(c.ToString()));
					regexes[pattern] = new Regex(regex.Append("$").ToString(), RegexOptions.Singleline);
				}
				return ((Regex)regexes[pattern]).IsMatch(path);
			}
		}

		/// <summary>
		/// One message on the wire, in one write: its length, then the array of its parts,
		/// serialized.
		/// </summary>
		public static void Write(Stream stream, params object[] message)
		{
			MemoryStream buffer = new MemoryStream();
			buffer.Write(new byte[4], 0, 4);
			new BinaryFormatter().Serialize(buffer, message);
			byte[] bytes = buffer.ToArray();
			BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// The next message, or null when the other side has closed the connection.
		/// </summary>
		public static object[] Read(Stream stream)
		{
			byte[] length = ReadBytes(stream, 4);
			if (length == null)
				return null;
			byte[] bytes = ReadBytes(stream, BitConverter.ToInt32(length, 0));
			if (bytes == null)
				return null;
			return (object[])new BinaryFormatter().Deserialize(new MemoryStream(bytes));
		}

		private static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			for (int done = 0; done < count; )
			{
				int n = stream.Read(bytes, done, count - done);
				if (n <= 0)
					return null;
				done += n;
			}
			return bytes;
		}
	}
}
