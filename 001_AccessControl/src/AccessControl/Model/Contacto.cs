/*
 * Maps one row of the SQLite table "contactos": an integer id and idEvento, and seventeen string
 * columns (codigoIdentificacion, fechaLectura and campo1 to campo15).
 */
namespace AccessControl.Model
{
    [SQLite.Table("contactos")]
    public class Contacto
    {
        /// <summary>
        /// The key is not marked auto-increment, so each inserted row must carry its own unique id.
        /// </summary>
        [SQLite.PrimaryKey]
        public int id { get; set; }
        public int idEvento { get; set; }
        public string codigoIdentificacion { get; set; }
        public string fechaLectura { get; set; }
        public string campo1 { get; set; }
        public string campo2 { get; set; }
        public string campo3 { get; set; }
        public string campo4 { get; set; }
        public string campo5 { get; set; }
        public string campo6 { get; set; }
        public string campo7 { get; set; }
        public string campo8 { get; set; }
        public string campo9 { get; set; }
        public string campo10 { get; set; }
        public string campo11 { get; set; }
        public string campo12 { get; set; }
        public string campo13 { get; set; }
        public string campo14 { get; set; }
        public string campo15 { get; set; }
    }
}
