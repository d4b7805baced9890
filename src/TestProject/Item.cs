/*
 * One entry with display text, held in a Category's Items collection.
 */
namespace TestProject
{

	public class Item
	{
		public string Text { get; set; }
	}
}
