using System.Collections.ObjectModel;
using System.Diagnostics;
namespace TestProject
{
	
	public class Category
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<Item> items;
		/// <summary>
		/// Replacing the collection raises no notification; only adds and removes on the existing
		/// instance are observed.
		/// </summary>
		public ObservableCollection<Item> Items { get { return items; } set { items = value; } }
	}
}
