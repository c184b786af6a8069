/*
 * Runs the access-control screen for one selected door. A scanned code arrives either through
 * SessionHelper.SCAN_DATA when the page appears or through a MessagingCenter "zebra"/"barcode"
 * message. Dni.getDni turns it into an identifier, which is looked up online through EventoService
 * or offline in the local DatabaseManager. FillContacto shows the contact's four fields and
 * whether a reading already exists for this contact, door and direction; if none does, SaveLectura
 * records one, either at once under autoguardado or from the save button. The fields Contacto,
 * Puerta, ConfiguracionLocal and Entrada are shared by every step, and a double tap opens a key
 * popup that leads to ending the session.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AccessControl.Model;
using AccessControl.Services;
using AccessControl.SQL;
using AccessControl.Helpers;

namespace AccessControl.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlPage : ContentPage
    {
        /// <summary>
        /// Local settings loaded in the constructor; online and autoguardado choose between the
        /// remote and local paths throughout, and iniciado marks a running session.
        /// </summary>
        ConfiguracionLocal ConfiguracionLocal;
        /// <summary>
        /// Decides, per field, whether FillContacto prefixes the value with the field's name.
        /// </summary>
        ConfiguracionCampos ConfiguracionCampos;
        /// <summary>
        /// Contact from the last lookup, or null after Limpiar or a failed search; Guardar_Clicked
        /// and Editar_Clicked refuse to act while it is null.
        /// </summary>
        Contacto Contacto;
        Puerta Puerta;
        public DatabaseManager db { get; set; }
        /// <summary>
        /// Direction of the reading: true for entrance, false for exit. It takes part in the
        /// duplicate check and is stored in each saved Lectura.
        /// </summary>
        bool Entrada = true;

        public ControlPage()
        {
            InitializeComponent();
            
            // Skips database access in the XAML designer, where only the controls are built.
            if (!DesignMode.IsDesignModeEnabled)
            {

                db = new DatabaseManager();
                this.ConfiguracionLocal = db.FindConfiguracionLocal();
                // Marks the session as started and persists it; Terminar sets it back to 0.
                this.ConfiguracionLocal.iniciado = 1;
                db.Update(ConfiguracionLocal);
                this.ConfiguracionCampos = db.FindConfiguracionCampos();
                this.Puerta = db.FindPuertaSeleccionada();
                lblNombrePuerta.Text = this.Puerta.descripcion.ToUpper();
                
                // The edit button shows only when the selected event has editarContacto equal to
                // 1.
                if (db.FindEventoSeleccionado().editarContacto == 1)
                {
                    btnEditar.IsVisible = true;
                } else
                {
                    btnEditar.IsVisible = false;
                }

                // Limpiar must run after ConfiguracionLocal is loaded, because it reads
                // autoguardado.
                Limpiar();
                this.Entrada = true;
                ShowModo();

                // Under autosave the button stays hidden, since FillContacto saves on its own.
                if (ConfiguracionLocal.autoguardado == 1)
                {
                    btnGuardar.IsVisible = false;
                }

                // Sync_Clicked does nothing in online mode, so the sync icon is removed.
                if (ConfiguracionLocal.online == 1)
                {
                    btnSync.IconImageSource = null;
                }
               
                // A double tap anywhere on the page shows the key popup, whose accept button is
                // checked in AceptarClave_Clicked.
                this.contentPage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        popupKey.IsVisible = true;
                    }),
                    NumberOfTapsRequired = 2
                });
            }
        }

        

        /// <summary>
        /// Clears the current result first; when this page returns, OnAppearing picks up any scan
        /// text left in SessionHelper.SCAN_DATA.
        /// </summary>
        private void Leer_Tapped(object sender, EventArgs e)
        {
            this.Limpiar();
            Navigation.PushAsync(new ScanConfigPage());
        }

        /// <summary>
        /// Manual sync runs only offline, and any sync error is shown in an alert instead of
        /// leaving the event handler.
        /// </summary>
        private async void Sync_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ConfiguracionLocal.online != 1)
                {
                    await SyncHelper.Sync(db, true);
                }
            } catch(Exception ex)
            {
                await DisplayAlert("Atención!!!", "Error [" + ex.Message + "]", "Ok");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.MessagingCenterSuscribe();

            // The value is cleared before the lookup so that the same scan is not processed again
            // the next time the page appears.
            if (!string.IsNullOrEmpty(SessionHelper.SCAN_DATA))
            {
                var text = SessionHelper.SCAN_DATA;
                SessionHelper.SCAN_DATA = null;

                var dni = Dni.getDni(text);

                try
                {
                    BuscarContacto(dni, text);
                } catch (Exception ex)
                {
                    DisplayAlert("Atención!!!", "Error buscando contacto " + ex.Message, "Ok");
                }

            }
        }

        /// <summary>
        /// When Dni.getDni reports an error, the raw scan text becomes the identifier, so codes
        /// that are not DNIs can still match a contact.
        /// </summary>
        private void BuscarContacto(Dni dni, string scanData)
        {
            string identifier = null;

            if (!dni.Error)
            {
                identifier = dni.DNI;
            }
            else
            {
                identifier = scanData;
            }

            if (ConfiguracionLocal.online == 1)
            {
                BuscarContactoOnline(identifier);
            } else
            {
                BuscarContactoOffline(identifier);
            }
        }
            

        /// <summary>
        /// Errors from either service call or from FillContacto reach the catch and show a
        /// connection alert. When a contact is found, the existing reading for this door and
        /// direction, or null, decides the result in FillContacto.
        /// </summary>
        private async void BuscarContactoOnline(string identifier)
        {
            try
            {
                Evento Evento = db.FindEventoSeleccionado();
                Contacto = await EventoService.FindContactoByIdentifier(identifier, Evento);
                if (Contacto != null)
                {
                    Lectura lectura = await EventoService.FindLecturaBy(Contacto, Puerta, this.Entrada);
                    this.FillContacto(lectura);
                }
                else
                {
                    imgOk.Source = "nook.png";
                    lblLinea1.Text = "Atención!!!";
                    lblLinea2.Text = "El contacto no existe";
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Atención!!!", "Error consultando el servicio. Por favor verifique la conexión a internet." + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Offline, a contact on the white list skips the duplicate check: FillContacto receives
        /// null and treats the scan as a correct new reading.
        /// </summary>
        private void BuscarContactoOffline(string identifier)
        {
            Contacto = this.db.FindContactoBy(identifier);
            if(Contacto != null)
            {
                //Primero buscamos si esta en lista blanca
                ListaBlanca listaBlanca = db.FindListaBlanca(identifier);

                if (listaBlanca != null)
                {
                    FillContacto(null);
                } else
                {
                    Lectura lectura = db.FindLecturasBy(Contacto, Puerta, Entrada);
                    FillContacto(lectura);
                }
               
            }
            else
            {
                imgOk.Source = "nook.png";
                lblLinea1.Text = "Atención!!!";
                lblLinea2.Text = "El contacto no existe";
            }
        }

        /// <summary>
        /// Each label shows the raw value, or "name : value" when its mostrarNombre flag is set.
        /// For example, nombreCampo1 "Apellido" with campo1 "X" gives "Apellido : X".
        /// </summary>
        private void FillContacto(Lectura lectura)
        {
            lblCampo1.Text = Contacto.campo1;
            if (ConfiguracionCampos.mostrarNombreCampo1) lblCampo1.Text = ConfiguracionCampos.nombreCampo1 + " : " + Contacto.campo1;
            lblCampo2.Text = Contacto.campo2;
            if (ConfiguracionCampos.mostrarNombreCampo2) lblCampo2.Text = ConfiguracionCampos.nombreCampo2 + " : " + Contacto.campo2;
            lblCampo3.Text = Contacto.campo3;
            if (ConfiguracionCampos.mostrarNombreCampo3) lblCampo3.Text = ConfiguracionCampos.nombreCampo3 + " : " + Contacto.campo3;
            lblCampo4.Text = Contacto.campo4;
            if (ConfiguracionCampos.mostrarNombreCampo4) lblCampo4.Text = ConfiguracionCampos.nombreCampo4 + " : " + Contacto.campo4;

            // A non-null lectura means the contact was already read at this door in this
            // direction. The screen shows that reading's time and disables saving until Limpiar.
            if (lectura != null)
            {
                imgOk.Source = "nook.png";
                imgPattern.Source = "patternnook.png";
                lblLinea1.Text = "Contacto ya leído en esta puerta";
                lblLinea2.Text = lectura.fechaLectura;
                this.PermiteGuardar(false);
            }
            else
            {
                imgOk.Source = "ok.png";
                imgPattern.Source = "patternok.png";
                lblLinea1.Text = "Lectura correcta";
                lblLinea2.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                // Autosave records the reading immediately; otherwise the user confirms it with
                // the save button.
                if (ConfiguracionLocal.autoguardado == 1)
                {
                    SaveLectura();
                }

            }
        }

        /// <summary>
        /// Builds a reading from the selected event, the door, the current user, the contact and
        /// the direction. Online it is uploaded as a one-item list; offline it is stored in the
        /// local database.
        /// </summary>
        private async void SaveLectura()
        {
            Evento Evento = db.FindEventoSeleccionado();
            Usuario Usuario = db.FindUsuario();
            Lectura lectura = new Lectura();
            // Stored as text in the same dd/MM/yyyy HH:mm:ss form that FillContacto displays.
            lectura.fechaLectura = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            lectura.idEvento = Evento.id;
            lectura.idPuerta = Puerta.id;
            lectura.username = Usuario.username;
            lectura.idContacto = Contacto.id;
            lectura.entrada = this.Entrada;

            if (ConfiguracionLocal.online == 1)
            {
                // An async void method's error passes by its caller's catch, so a failed upload is
                // shown here.
                try
                {
                    await EventoService.Update(new List<Lectura>() { lectura });
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Atención!!!", "Error grabando lectura " + ex.Message, "Ok");
                }
            }
            else
            {
                db.Save(lectura);
            }
        }
        private void Limpiar_Clicked(object sender, EventArgs e)
        {
            Limpiar();
        }

        /// <summary>
        /// Resets the result area and re-enables saving after a duplicate has disabled it. Contacto
        /// is dropped, so saving or editing needs a new scan.
        /// </summary>
        private void Limpiar()
        {
            lblCampo1.Text = "";
            lblCampo2.Text = "";
            lblCampo3.Text = "";
            lblCampo4.Text = "";
            btnLimpiar.Text = "LIMPIAR";
            imgOk.Source = null;
            imgPattern.Source = "patternok.png";
            lblLinea1.Text = "";
            lblLinea2.Text = "";
            PermiteGuardar(true);
            Contacto = null;

            // Keeps the button hidden under autosave, because PermiteGuardar changes only its
            // enabled state and colour.
            if (ConfiguracionLocal.autoguardado == 1)
            {
                btnGuardar.IsVisible = false;
            }
        }

        /// <summary>
        /// Switches the enabled state and the background colour together, so a disabled button also
        /// looks grey.
        /// </summary>
        private void PermiteGuardar(Boolean p)
        {

            if (p)
            {
                btnGuardar.IsEnabled = true;
                btnGuardar.BackgroundColor = Color.FromHex("#395820");
            } else
            {
                btnGuardar.IsEnabled = false;
                btnGuardar.BackgroundColor = Color.FromHex("#C2C2C2");
            }
        }

        /// <summary>
        /// Limpiar runs after the save attempt whatever its outcome, clearing the screen for the
        /// next scan.
        /// </summary>
        private async void Guardar_Clicked(object sender, EventArgs e)
        {
            if (Contacto == null)
            {
                await DisplayAlert("Atención!!!", "Debe leer un contacto primero", "Ok");
                return;
            }

            try
            {
                SaveLectura();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Atención!!!", "Error grabando lectura " + ex.Message, "Ok");
            }
            Limpiar();


        }

        /// <summary>
        /// Offline sessions sync before ending. If the sync fails, an alert is shown and the method
        /// returns, leaving iniciado at 1 and the page open. Otherwise the session is marked
        /// stopped, persisted, and the modal page is closed.
        /// </summary>
        private async void Terminar()
        {
            if (ConfiguracionLocal.online != 1)
            {
                try
                {
                    await SyncHelper.Sync(db, false);

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Atención!!!", "Error [" + ex.Message + "]", "Ok");
                    return;
                }
            }
            ConfiguracionLocal.iniciado = 0;
            db.Update(ConfiguracionLocal);
            await this.Navigation.PopModalAsync();
        }


        /// <summary>
        /// The key is the current day followed by the month, as four digits from the device clock.
        /// Blank input becomes "" and never matches.
        /// </summary>
        private async void AceptarClave_Clicked(object sender, EventArgs e)
        {
            string clave = txtClave.Text;
            if (string.IsNullOrWhiteSpace(clave))
                clave = "";
            string tmp = DateTime.Now.ToString("ddMM");

            if (clave.Equals(tmp))
            {
                Terminar();
            }
            else
            {
                await DisplayAlert("Atención!!!", "La clave ingresada es incorrecta!!!", "OK");
                txtClave.Text = "";
            }
        }

        private void CancelarClave_Clicked(object sender, EventArgs e)
        {
            popupKey.IsVisible = false;
        }

        /// <summary>
        /// The new direction changes which earlier readings count as duplicates on the next lookup.
        /// </summary>
        private void Modo_Tapped(object sender, EventArgs e)
        {
            Entrada = !Entrada;
            ShowModo();
        }

        private void ShowModo()
        {
            if (Entrada)
            {
                imgEntrada.IsVisible = true;
                lblModo.Text = "ENTRADA";
                imgSalida.IsVisible = false;
            }
            else
            {
                imgEntrada.IsVisible = false;
                lblModo.Text = "SALIDA";
                imgSalida.IsVisible = true;
            }
        }

        private async void Editar_Clicked(object sender, EventArgs e)
        {
            if (Contacto == null)
            {
                await DisplayAlert("Atención!!!", "Debe leer un contacto primero", "Ok");
                return;
            }

            await Navigation.PushAsync(new FormularioContactoPage(Contacto));
        }

        /// <summary>
        /// Lookups update labels, so each barcode is handled on the main thread. OnAppearing calls
        /// this method each time the page shows, and OnDisappearing removes the subscription.
        /// </summary>
        private void MessagingCenterSuscribe()
        {
            MessagingCenter.Subscribe<string, string>("zebra", "barcode", (sender, arg) => {
                Device.BeginInvokeOnMainThread(() => {

                    var dni = Dni.getDni(arg);

                    try
                    {
                        BuscarContacto(dni, arg);
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atención!!!", "Error buscando contacto " + ex.Message, "Ok");
                    }

                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the page on screen reads the scanner's codes; OnAppearing subscribes again.
            MessagingCenter.Unsubscribe<string, string>("zebra", "barcode");
        }
    }
}
