// Stand-in for the shared dictionary library (see the README): a value made of named values.
namespace GroupLab.Networking
{
	using System;
	using System.Collections;

	[Serializable]
	public class Map
	{
		private Hashtable values = new Hashtable();

		/// <summary>
		/// Null for a name that is not set.
		/// </summary>
		public object this[string name]
		{
			get { return values[name]; }
			set { values[name] = value; }
		}
	}
}
