/*
 * Handles login: at construction it reads the local configuration and, if a session is already
 * marked as started, opens the control page modally. Otherwise the button handler checks the
 * fields, signs in through the service, replaces the stored user and opens the event page. A
 * progress overlay covers the service call.
 */
using System;
using AccessControl.Helpers;
using AccessControl.Model;
using AccessControl.SQL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AccessControl.Services;
using Plugin.Hud.Abstractions;
using Plugin.Hud;

namespace AccessControl.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public DatabaseManager db { get; set; }

		public LoginPage()
		{
			InitializeComponent();
			// Skipped in the designer so no database is opened during preview.
			if (!DesignMode.IsDesignModeEnabled)
			{
				db = new DatabaseManager();
				ConfiguracionLocal configuracion = db.FindConfiguracionLocal();
				// A stored configuration with iniciado equal to 1 bypasses the login form.
				if (configuracion != null && configuracion.iniciado == 1 )
				{
					Navigation.PushModalAsync(new NavigationPage(new ControlPage())
					{
						BarTextColor = Color.FromHex("#FFFFFF"),
						BarBackgroundColor = Color.FromHex("#78EA36")
					});
				}
            }
		}

		async void Login_Clicked(object sender, EventArgs e)
		{
			if (txtUsuario.Text == "")
			{
				await DisplayAlert("Atención!!!", "Debe ingresar el usuario", "Ok");
				return;
			}
			if (txtPassword.Text == "")
			{
				await DisplayAlert("Atención!!!", "Debe ingresar la clave", "Ok");
				return;
			}

			IHud hud = CrossHud.Current;
			try
			{
				hud.Show(loadingMessage: "Ingresando al sistema...");

				// A null result means wrong credentials, while a thrown exception is reported as a
				// connection error.
				Usuario usuario = await EventoService.Login(txtUsuario.Text, txtPassword.Text);
				if (usuario == null)
				{
					await DisplayAlert("Atención!!!", "Usuario o clave incorrectos", "Ok");
					return;
				}

				SessionHelper.LOGIN = true;

				//Limpiar y guardar el usuario
				db.RemoveAll<Usuario>();
				db.Save<Usuario>(usuario);

				await Navigation.PushAsync(new EventoPage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Atención!!!", "Error conectando al servidor, verifique que tenga internet [" + ex.Message + "]", "Ok");
				return;
			}
			finally
			{
				// Runs on every path, including the early return for a null user, so the overlay
				// is always dismissed.
				hud.Dismiss();
			}
		}
	}
}
