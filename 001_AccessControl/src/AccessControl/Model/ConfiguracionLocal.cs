/*
 * Local settings row in the configuracionlocal table. FindConfiguracionLocal returns its first row
 * or null.
 */
using SQLite;

namespace AccessControl.Model
{
    [Table("configuracionlocal")]
    public class ConfiguracionLocal
    {
        [PrimaryKey]
        public int id { get; set; }
        public string alias { get; set; }
        public int online { get; set; }
        public int autoguardado { get; set; }
        public int iniciado { get; set; }
    }
}
