/*
 * Lists the current user's events and lets them pick one before continuing. Outside the designer,
 * creation clears the local Evento table, downloads events from EventoService for the stored
 * user's username, saves each one, and reloads the list from the database. Tapping a row marks it
 * selected in the database and refreshes the list. The start button opens PuertaPage only when the
 * database reports a selected event, and exiting deletes the stored Usuario rows and pops the
 * page.
 */
using System;
using System.Collections.Generic;
using AccessControl.Model;
using AccessControl.SQL;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Hud;
using Plugin.Hud.Abstractions;
using Plugin.DeviceInfo;
using AccessControl.Services;

namespace AccessControl.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventoPage : ContentPage
    {
        public List<Evento> Eventos { get; set; }
        public DatabaseManager db { get; set; }

        public EventoPage()
        {
            InitializeComponent();
            // In the designer there is no database, so three sample events fill the list for
            // previewing the layout.
            if (DesignMode.IsDesignModeEnabled)
            {
                Eventos = new List<Evento>();
                Evento Evento = new Evento();
                Evento.descripcion = "Evento 1";
                Eventos.Add(Evento);
                Evento = new Evento();
                Evento.descripcion = "Evento 2";
                Eventos.Add(Evento);
                Evento = new Evento();
                Evento.descripcion = "Evento 3";
                Eventos.Add(Evento);

                lstEvento.ItemsSource = null;
                lstEvento.ItemsSource = Eventos;
            }
            else
            {
                db = new DatabaseManager();

                // This is async void and is not awaited, so the constructor returns while the
                // download is still running.
                SincronizarEventos();
            }
        }

        private async void SincronizarEventos()
        {
            IHud hud = CrossHud.Current;
            hud.Show("Sincronizando eventos", -1, MaskType.Clear, true, null, null, null, null);
            try
            {
                // Local events are deleted before the service call, so if the call throws, the
                // list stays empty and only the alert is shown.
                db.RemoveAll<Evento>();
                Eventos = await EventoService.FindEventosBy(db.FindUsuario().username);
                foreach (var item in Eventos)
                {
                    db.Save(item);
                }
                FillEventos();
            }
            catch (Exception ex)
            {
                hud.Dismiss();
                await DisplayAlert("Atención!!!", string.Format("Error llamando al servicio [{0}]", ex.Message), "Ok");
            }
            finally
            {
                hud.Dismiss();
            }
        }

        private void FillEventos()
        {
            // The list is reloaded from the database rather than taken from the download, so it
            // reflects stored state such as the selection made by Seleccionar.
            Eventos = db.FindEventos();
            // Setting ItemsSource to null first makes the ListView rebuild its rows even when it
            // gets a fresh list with the same contents.
            lstEvento.ItemsSource = null;
            lstEvento.ItemsSource = Eventos;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Evento Evento = (Evento)e.Item;
            db.Seleccionar(Evento);

            FillEventos();
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            ViewCell cell = (ViewCell)sender;
            Evento item = (Evento)cell.BindingContext;
            // Rows alternate by their position in Eventos. Indexes 0 and 2 get the darker tint
            // with alpha 0x40, and indexes 1 and 3 get the lighter tint with alpha 0x20.
            var index = Eventos.IndexOf(item);
            if (cell.View != null)
            {
                var content = cell.View.FindByName<StackLayout>("cellStack");
                if (index % 2 == 0)
                {
                    content.BackgroundColor = Color.FromHex("#40000000");
                }
                else
                {
                    content.BackgroundColor = Color.FromHex("#20000000");
                }

            }
        }

        private async void btnSalir_Clicked(object sender, EventArgs e)
        {
            bool response = await DisplayAlert("Atención", "¿Desea salir?", "Si", "No");
            if (response) {
                // After the Usuario rows are removed, FindUsuario no longer returns the user whose
                // events were synchronized.
                db.RemoveAll<Usuario>();
                await Navigation.PopAsync();
            }
        }

        private async void btnComenzar_Clicked(object sender, EventArgs e)
        {
            IHud hud = CrossHud.Current;
            try
            {
                // Selection is read from the database, not from the ListView, so it relies on
                // Handle_ItemTapped having stored it.
                if (db.FindEventoSeleccionado() == null)
                {
                    await DisplayAlert("Atención", "Debe seleccionar un evento", "Ok");
                    return;
                }               
                await Navigation.PushAsync(new PuertaPage());
            }
            catch (Exception ex)
            {
                hud.Dismiss();
                await DisplayAlert("Atención!!!", string.Format("Error sincronizando evento, verifique que tenga conexión a internet [{0}]", ex.Message), "Ok");
            }
        }
    }
}
