/*
 * Holds Items in an ObservableCollection, so bound views see added or removed entries.
 */
using System.Collections.ObjectModel;
namespace TestProject
{
	
	public class Category
	{
		public ObservableCollection<Item> Items { get; set; }
	}
}
