/*
 * Username and password pair. Login matches both columns locally, and EventoService.Login fills it
 * from JSON.
 */
using AccessControl.Helpers;
using AccessControl.SQL;
using Newtonsoft.Json;
using SQLite;

namespace AccessControl.Model
{
    [SQLite.Table("usuarios")]
    public class Usuario
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
