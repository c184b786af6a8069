/*
 * Door row in puertas. Seleccionar resets all seleccionado flags before marking one.
 */
namespace AccessControl.Model
{
    [SQLite.Table("puertas")]
    public class Puerta
    {
        [SQLite.PrimaryKey]
        public int id { get; set; }
        public string descripcion { get; set; }
        public int seleccionado { get; set; }
    }
}
