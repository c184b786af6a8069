/*
 * Code row. FindListaBlanca looks rows up by exact codigo.
 */
namespace AccessControl.Model
{
    [SQLite.Table("ListaBlanca")]
    public class ListaBlanca
    {
        [SQLite.PrimaryKey]
        public int id { get; set; }

        public string codigo { get; set; }
    }
}
