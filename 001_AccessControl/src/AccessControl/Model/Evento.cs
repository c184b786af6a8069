/*
 * Event row in eventos. Seleccionar resets every seleccionado to 0, then sets the chosen one to 1.
 */
namespace AccessControl.Model
{
    [SQLite.Table("eventos")]
    public class Evento
    {
        [SQLite.PrimaryKey]
        public int id { get; set; }
        public string descripcion { get; set; }
        public int editarContacto { get; set; }
        public int seleccionado { get; set; }
    }
}
