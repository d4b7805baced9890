using System.Diagnostics;
namespace TestProject
{

	public class Item
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string text;
		/// <summary>
		/// Plain property with no change notification, so edits to Text after binding won't refresh
		/// the view.
		/// </summary>
		public string Text { get { return text; } set { text = value; } }
	}
}
