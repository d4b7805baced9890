/*
 * Exposes a Category pre-filled with four text items; replacing it goes through SetProperty under
 * the name Cat.
 */
using XLabs.Forms.Mvvm;

namespace TestProject
{


	public class TestViewModel : ViewModel
	{

		private Category _cat;

		public TestViewModel()
		{
			// Items starts null in Category, so it is created before the Add calls.
			_cat = new Category
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<Item>()
			};
			_cat.Items.Add(new Item
			{
				Text = "Hello",
			});

			_cat.Items.Add(new Item
			{
				Text = "Bar",
			});
			_cat.Items.Add(new Item
			{
				Text = "Foo",
			});
			_cat.Items.Add(new Item
			{
				Text = "Biz",
			});
		}

	    

		public Category Cat {

			get
			{
				return _cat;
			}
			set
			{
				SetProperty(ref _cat, value, "Cat");
			}

		}
	}

}
