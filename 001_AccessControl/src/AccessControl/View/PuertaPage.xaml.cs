/*
 * Shows the doors for the currently selected event and lets the user choose one before moving on
 * to configuration. Outside design mode, the constructor starts a sync without awaiting it. The
 * sync clears the stored doors, fetches them from EventoService, saves each one, and then reloads
 * the list from the database. Tapping a row stores it as selected through the database and reloads
 * the list. The start button checks that selection before it navigates.
 */
using System;
using System.Collections.Generic;
using AccessControl.Model;
using AccessControl.Services;
using AccessControl.SQL;
using Plugin.Hud;
using Plugin.Hud.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AccessControl.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PuertaPage : ContentPage
    {
        public List<Puerta> Puertas { get; set; }
        public DatabaseManager db { get; set; }

        public PuertaPage()
        {
            InitializeComponent();

            // In the designer, three sample doors are bound and no database is created, so db
            // stays null there.
            if(!DesignMode.IsDesignModeEnabled)
            {
                db = new DatabaseManager();
                // This is async void, so the constructor returns while the service call is still
                // running.
                SincronizarPuertas();
            }
            else
            {
                Puertas = new List<Puerta>();
                Puertas.Add(new Puerta
                {
                    descripcion = "Puerta 1",
                });

                Puertas.Add(new Puerta
                {
                    descripcion = "Puerta 2",
                });

                Puertas.Add(new Puerta
                {
                    descripcion = "Puerta 3",
                });

                lstPuerta.ItemsSource = null;
                lstPuerta.ItemsSource = Puertas;
            }
        }

        async void SincronizarPuertas()
        {
            var hud = CrossHud.Current;
            hud.Show("Sincronizando puertas", -1f, MaskType.Clear);

            try
            {
                // Local doors are deleted before fetching. If the service throws, the table stays
                // empty and the list is not refilled.
                db.RemoveAll<Puerta>();
                Puertas = await EventoService.FindPuertasBy(db.FindEventoSeleccionado());
                foreach (var puerta in Puertas)
                {
                    db.Save(puerta);
                }

                FillPuertas();
            }
            catch(Exception ex)
            {
                // The HUD is dismissed before the alert is shown, and finally dismisses it again
                // on every path.
                hud.Dismiss();
                await this.DisplayAlert("Atención!!!", "Error llamando al servicio [" + ex.Message + "]", "Ok");
            }
            finally
            {
                hud.Dismiss();
            }
        }

        private void FillPuertas()
        {
            // The list is reloaded from the database rather than taken from the service result, so
            // it reflects the stored selection state.
            Puertas = db.FindPuertas();
            lstPuerta.ItemsSource = null;
            lstPuerta.ItemsSource = Puertas;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var item = (Puerta)e.Item;
            db.Seleccionar(item);
            FillPuertas();
        }

        void Cell_OnAppearing(object sender, EventArgs e)

        {
            ViewCell cell = (ViewCell)sender;
            Puerta item = (Puerta)cell.BindingContext;

            // Puertas is the list bound to the ListView, so the cell's item is normally found. A
            // miss returns -1, and -1 % 2 is -1, which takes the lighter shade.
            int index = Puertas.IndexOf(item);

            if(cell.View != null)
            {
                StackLayout stk = cell.View.FindByName<StackLayout>("cellStack");
                // Even rows get a darker translucent black (alpha 0x20) and odd rows a lighter one
                // (0x10), which alternates the shading.
                if (index % 2 == 0)
                {
                    stk.BackgroundColor = Color.FromHex("#20000000");
                }
                else
                {
                    stk.BackgroundColor = Color.FromHex("#10000000");
                }
            }
            
        }
        

        private async void btnSalir_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void btnComenzar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The selection is read back from the database, not from the tapped row, so a door
                // must have been tapped and saved as selected.
                if(db.FindPuertaSeleccionada() == null)
                {
                    await this.DisplayAlert("Atención", "Debe seleccionar una puerta", "Ok");
                    return;
                }

                await Navigation.PushAsync(new ConfiguracionPage());
            }
            catch(Exception ex)
            {
                await this.DisplayAlert("Atención!!!", "Error sincronizando puerta, verifique que tenga conexión a internet [" + ex.Message + "]", "Ok");
            }
            
        }
    }
}
