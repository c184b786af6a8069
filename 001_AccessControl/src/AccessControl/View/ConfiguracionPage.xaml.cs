/*
 * Lets the user pick online or offline mode, autosave and an alias, and keeps them in a single
 * local configuration row. The constructor fills the controls from that row, or uses defaults when
 * there is none. Starting saves the choices first. Offline mode then runs a full download sync,
 * while online mode refreshes the selected event's field configuration from the service and clears
 * local contacts. Finally the control page opens modally.
 */
using AccessControl.CustomRender;
using AccessControl.Helpers;
using AccessControl.Model;
using AccessControl.SQL;
using ZXing.Mobile;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AccessControl.Services;
using Plugin.Hud;

namespace AccessControl.View
{
    ///<summary>
    ///Clase inicial para la configuración de la aplicación.
    ///</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfiguracionPage : ContentPage
    {
        /// <summary>
        /// Only set outside design mode, yet both handlers use it.
        /// </summary>
        public DatabaseManager db { get; set; }

        public ConfiguracionPage()
        {
            InitializeComponent();
            // Keeps the XAML previewer from touching the database or session.
            if (!DesignMode.IsDesignModeEnabled)
            {
                db = new DatabaseManager();

                lblAlias.Text = SessionHelper.GetUUID();
                // The entry always starts with the UUID, even when an alias is stored, so starting
                // without editing it saves the UUID as the alias.
                txtUuidAlias.Text = SessionHelper.GetUUID();


                ConfiguracionLocal configLocal = db.FindConfiguracionLocal();
                if (configLocal != null)
                {
                    // Flags are stored as integers, so 1 means on and anything else means off.
                    swOnline.IsToggled = (configLocal.online == 1) ? true : false;
                    swAutoguardado.IsToggled = (configLocal.autoguardado == 1) ? true : false;
                    lblAlias.Text = configLocal.alias;
                }
                else
                {
                    // No saved row yet, so the defaults are online on and autosave off.
                    swOnline.IsToggled = true;
                    swAutoguardado.IsToggled = false;
                }
            }
        }



        async void btnSalir_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void Comenzar_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Actualizo el alias
                ConfiguracionLocal c = db.FindConfiguracionLocal();
                if (c == null)
                {
                    // Saved first so the Update below has a stored row to modify.
                    c = new ConfiguracionLocal();
                    db.Save(c);
                }
                c.autoguardado = swAutoguardado.IsToggled ? 1 : 0;
                c.online = swOnline.IsToggled ? 1 : 0;
                // Cleared on every start.
                c.iniciado = 0;
                c.alias = txtUuidAlias.Text;
                db.Update(c);

                if (c.online == 0)
                {
                    // Aquí hace toda la sincronización de descarga de filas
                    await SyncHelper.Sync(db, true);
                }
                else
                {
                    // En este caso la aplicación va a trabajar "on line"
                    Evento eventoActual = db.FindEventoSeleccionado();
                    // Old field configuration is removed before fetching, so a null result leaves
                    // none stored.
                    db.RemoveAll<ConfiguracionCampos>();
                    ConfiguracionCampos configCampos = await EventoService.FindConfiguracionCamposBy(eventoActual);
                    if (configCampos != null)
                    {
                        db.Save(configCampos);
                    }
                    db.RemoveAll<Contacto>();

                }

                await Navigation.PushModalAsync(new NavigationPage(new ControlPage())
                {
                    BarTextColor = Color.FromHex("#FFFFFF"),
                    BarBackgroundColor = Color.FromHex("#78EA36")
                });
            }
            catch (Exception ex)
            {
                // Settings saved by the earlier Update remain even if the sync or fetch fails.
                await DisplayAlert("Atención!!!", "Error [" + ex.Message + "]", "Ok");
            }
        }
    }
}
