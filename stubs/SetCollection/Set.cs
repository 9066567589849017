// Stand-in for the outside SetCollection library, which no registry serves: only the members
// that this program calls, kept in the framework's own HashSet.
using System.Collections;
using System.Collections.Generic;

namespace SetCollection
{
	/// <summary>
	/// An unordered collection that holds each item once.
	/// </summary>
	public class Set : IEnumerable
	{
		private HashSet<object> _items = new HashSet<object>();

		public void Add(object item)
		{
			_items.Add(item);
		}

		public bool Contains(object item)
		{
			return _items.Contains(item);
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
