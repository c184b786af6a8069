/*
 * Starts the app by loading its XAML, then shows the login page inside a navigation stack.
 */
using AccessControl.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccessControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
