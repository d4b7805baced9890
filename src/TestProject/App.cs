using Xamarin.Forms;

namespace TestProject
{
	public class App : Application
	{
		public App ()
		{
			
			// The page set here is the first one shown, before any lifecycle callback runs.
			MainPage = new MyPage ();
		}

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
