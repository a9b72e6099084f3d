using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DorvaDex.Data
{
	/// <summary>
	/// Parses one XML data text with TMapper and serves the objects it holds.
	/// </summary>
	public class StaticDataProvider<T, TMapper> where T : XmlObject where TMapper : IDataMapper, new()
	{
		private List<T> _items;

		public StaticDataProvider(string data)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(data);
			_items = new TMapper().Map(doc).Cast<T>().ToList();
		}

		public List<T> SelectAll()
		{
			return new List<T>(_items);
		}

		/// <summary>
		/// Returns null when no object has this ID.
		/// </summary>
		public T FindByID(int id)
		{
			return _items.Find(x => x.ID == id);
		}
	}
}
