/*
 * Per-event field and column settings stored in the configuracioncampos table. SyncHelper clears
 * the table and saves the one object the server returns. DatabaseManager.FindConfiguracionCampos
 * then reads back the first row.
 */
namespace AccessControl.Model
{
    /// <summary>
    /// No property is marked [PrimaryKey].
    /// </summary>
    [SQLite.Table("configuracioncampos")]
    public class ConfiguracionCampos
    {
        /// <summary>
        /// The event this configuration belongs to, but the DatabaseManager lookup does not filter
        /// on it.
        /// </summary>
        public int idEvento { get; set; }
        public string nombreCampo1 { get; set; }
        public string nombreCampo2 { get; set; }
        public string nombreCampo3 { get; set; }
        public string nombreCampo4 { get; set; }
        public string nombreCampo5 { get; set; }
        public string nombreCampo6 { get; set; }
        public string nombreCampo7 { get; set; }
        public string nombreCampo8 { get; set; }
        public string nombreCampo9 { get; set; }
        public string nombreCampo10 { get; set; }
        public string nombreCampo11 { get; set; }
        public string nombreCampo12 { get; set; }
        public string nombreCampo13 { get; set; }
        public string nombreCampo14 { get; set; }
        public string nombreCampo15 { get; set; }
        /// <summary>
        /// Display flags exist only for the first four name slots. Slots 5 to 15 have none.
        /// </summary>
        public bool mostrarNombreCampo1 { get; set; }
        public bool mostrarNombreCampo2 { get; set; }
        public bool mostrarNombreCampo3 { get; set; }
        public bool mostrarNombreCampo4 { get; set; }
        /// <summary>
        /// There are fifteen numbered column slots, the same count as the numbered name slots, plus
        /// four named column settings.
        /// </summary>
        public string columnaXls1 { get; set; }
        public string columnaXls2 { get; set; }
        public string columnaXls3 { get; set; }
        public string columnaXls4 { get; set; }
        public string columnaXls5 { get; set; }
        public string columnaXls6 { get; set; }
        public string columnaXls7 { get; set; }
        public string columnaXls8 { get; set; }
        public string columnaXls9 { get; set; }
        public string columnaXls10 { get; set; }
        public string columnaXls11 { get; set; }
        public string columnaXls12 { get; set; }
        public string columnaXls13 { get; set; }
        public string columnaXls14 { get; set; }
        public string columnaXls15 { get; set; }
        public string columnaTipoAcreditado { get; set; }
        public string columnaCantidad { get; set; }
        public string columnaCorreo { get; set; }
        public string columnaIdentificador { get; set; }
    }
}
