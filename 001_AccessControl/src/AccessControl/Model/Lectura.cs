/*
 * Scan record in the lecturas table, kept until SyncHelper uploads all rows and deletes them. It
 * declares no primary key.
 */
namespace AccessControl.Model
{
    [SQLite.Table("lecturas")]
    public class Lectura
    {
        public string fechaLectura { get; set; }
        public int idEvento { get; set; }
        public int idContacto { get; set; }
        public int idPuerta { get; set; }
        public string username { get; set; }
        public bool entrada { get; set; }
    }
}
