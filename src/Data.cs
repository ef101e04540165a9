/*
 * Holds the entry list for XML serialization. XmlInclude lets XmlSerializer handle Person objects
 * inside the untyped ArrayList.
 */
using System.Collections;
using System.Xml.Serialization;

namespace Adressbook
{
	[XmlInclude(typeof(Person))]
	public class Data
	{
		private ArrayList entries;
		
		public Data()
		{
		}

		public Data(ArrayList entries)
		{
			this.entries = entries;
		}

		public ArrayList Entries
		{
			get { return entries; }
			set { entries = value; }
		}
	}
}
