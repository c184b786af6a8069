/*
 * Builds an edit form for one contact at runtime from stored field-name settings, then writes the
 * edited values back and saves them. The contact constructor loads the local and field settings
 * from DatabaseManager. GenerarFormulario then adds a label-and-entry row to stkScroll for each
 * field whose name is set, prefilled from the matching campoN. On save, FillContacto walks the
 * same fields in the same order to copy the entry text back into Contacto. The contact is then
 * sent through EventoService or updated in the local database, depending on the online flag, and
 * the page closes. Both walks must use the same conditions and order, and stkScroll must hold only
 * these rows, because rows are matched to fields by position.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AccessControl.Model;
using AccessControl.Services;
using AccessControl.CustomRender;
using AccessControl.SQL;
using Plugin.Hud;

namespace AccessControl.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormularioContactoPage : ContentPage
    {
        /// <summary>
        /// Set only by the contact constructor outside design mode; the parameterless constructor
        /// leaves this, both settings and Contacto unset.
        /// </summary>
        public DatabaseManager db { get; set; }

        ConfiguracionLocal ConfiguracionLocal { get; set; }
        ConfiguracionCampos ConfiguracionCampos { get; set; }
        Contacto Contacto { get; set; }

        /// <summary>
        /// Only loads the XAML; no field rows are built and no settings are read.
        /// </summary>
        public FormularioContactoPage()
        {
            InitializeComponent();
        }
        public FormularioContactoPage(Contacto contacto)
        {
            InitializeComponent();
            Contacto = contacto;
            // In the designer previewer the database is not touched and no rows are added, so only
            // the XAML layout shows.
            if (!DesignMode.IsDesignModeEnabled)
            {
                db = new DatabaseManager();
                // Both settings must be loaded before GenerarFormulario, which reads
                // ConfiguracionCampos for every field.
                ConfiguracionLocal = db.FindConfiguracionLocal();
                ConfiguracionCampos = db.FindConfiguracionCampos();
                GenerarFormulario();
            }

        }
        /// <summary>
        /// Checks fields 1 to 15 in order and skips any whose name is null or empty, so that
        /// field's value is neither shown nor edited. For example, with names set only for fields
        /// 1, 3 and 4, three rows are added: row 0 for campo1, row 1 for campo3 and row 2 for
        /// campo4.
        /// </summary>
        private void GenerarFormulario()
        {
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo1))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo1, Contacto.campo1);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo2))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo2, Contacto.campo2);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo3))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo3, Contacto.campo3);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo4))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo4, Contacto.campo4);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo5))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo5, Contacto.campo5);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo6))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo6, Contacto.campo6);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo7))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo7, Contacto.campo7);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo8))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo8, Contacto.campo8);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo9))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo9, Contacto.campo9);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo10))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo10, Contacto.campo10);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo11))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo11, Contacto.campo11);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo12))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo12, Contacto.campo12);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo13))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo13, Contacto.campo13);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo14))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo14, Contacto.campo14);
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo15))
            {
                AddRowForm(ConfiguracionCampos.nombreCampo15, Contacto.campo15);
            }
        }

        /// <summary>
        /// Each row is a vertical StackLayout with the label as child 0 and the CustomEntry as
        /// child 1. FillContacto casts child 1 to CustomEntry, so this child order must be kept.
        /// Rows are appended, so their order follows the call order in GenerarFormulario.
        /// </summary>
        private void AddRowForm(string nombreCampo, string valorCampo)
        {
            StackLayout stk = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Label lblNombreCampo = new Label
            {
                Text = nombreCampo,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stk.Children.Add(lblNombreCampo);
            // The entry starts with the contact's current value, so a save without edits writes
            // the same text back.
            CustomEntry txtInput = new CustomEntry
            {
                HeightRequest = 35,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                Text = valorCampo
            };
            stk.Children.Add(txtInput);
            stkScroll.Children.Add(stk);
        }
        /// <summary>
        /// Leaves Contacto unchanged, because entry text is copied into it only by Guardar_Clicked.
        /// </summary>
        private void Cancelar_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private async void Guardar_Clicked(object sender, EventArgs e)
        {
            // Runs before the try block, so an exception while reading the rows is not turned into
            // the alert below.
            FillContacto();
            try
            {
                // Only the value 1 sends the contact to the service; any other value saves it to
                // the local database.
                if (ConfiguracionLocal.online == 1)
                {
                    // The service call takes the stored user's username together with the contact.
                    Usuario Usuario = db.FindUsuario();
                    await EventoService.Update(Contacto, Usuario.username);
                    // The page closes only after the update finishes; if it throws, the page stays
                    // open with the user's edits.
                    await Navigation.PopAsync();
                }
                else
                {               
                    db.Update(Contacto);
                    await Navigation.PopAsync();
                }
                

            }
            catch (Exception ex)
            {
                    // Shows the exception message inside the alert text, and the user stays on the
                    // form.
                    await DisplayAlert("Atención!!!", "Error actualizando contacto [" + ex.Message + "]", "Ok");
            }
            
        }
        /// <summary>
        /// Writes each shown field's entry text into the matching campoN of Contacto. Fields
        /// without a name keep their previous values.
        /// </summary>
        private void FillContacto()
        {
            // GenerarFormulario adds a row only for each named field, in field order, so the next
            // named field reads the next row.
            int fila = 0;
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo1))
            {
                // The post-increment reads the current row and then moves fila to the next one, so
                // a skipped field uses up no row.
                Contacto.campo1 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo2))
            {
                Contacto.campo2 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo3))
            {
                Contacto.campo3 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo4))
            {
                Contacto.campo4 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo5))
            {
                Contacto.campo5 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo6))
            {
                Contacto.campo6 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo7))
            {
                Contacto.campo7 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo8))
            {
                Contacto.campo8 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo9))
            {
                Contacto.campo9 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo10))
            {
                Contacto.campo10 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo11))
            {
                Contacto.campo11 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo12))
            {
                Contacto.campo12 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo13))
            {
                Contacto.campo13 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo14))
            {
                Contacto.campo14 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
            if (!string.IsNullOrEmpty(ConfiguracionCampos.nombreCampo15))
            {
                // After the last field, fila equals the number of rows GenerarFormulario added,
                // since both methods check the same names.
                Contacto.campo15 = ((CustomEntry)((StackLayout)stkScroll.Children[fila++]).Children[1]).Text;
            }
        }


    }
}
