/*
 * Wraps one SQLite connection for the app's local store. The constructor opens it through the
 * platform's IDBInterface and creates every table, and the methods then read and write the model
 * types through it. Single-row lookups return the query's first result or null, while list queries
 * return every row. The chosen event or door is marked by a seleccionado flag of 1, which
 * Seleccionar writes and the Find…Seleccionado/Seleccionada methods read.
 */
using SQLite;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using AccessControl.SQL;
using AccessControl.Model;
using Xamarin.Forms;

namespace AccessControl.SQL
{
    public class DatabaseManager
    {
        /// <summary>
        /// Shared by every method. It is set once in the constructor and never replaced.
        /// </summary>
        SQLiteConnection dbConnection;


        /// <summary>
        /// The connection must be opened before CreateDB, which uses it. Both steps run on every
        /// construction.
        /// </summary>
        public DatabaseManager()
        {
            dbConnection = DependencyService.Get<IDBInterface>().CreateConnection();
            CreateDB();
        }

        /// <summary>
        /// Returns every event with no ORDER BY, so the order is whatever SQLite yields. An empty
        /// table gives an empty list.
        /// </summary>
        public List<Evento> FindEventos() {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from eventos ";

            return cmd.ExecuteQuery<Evento>();
        }

        /// <summary>
        /// Filters contacts by event id, with the integer written directly into the SQL text.
        /// </summary>
        private List<Contacto> FindContactosBy(int id)
        {
            return dbConnection.Query<Contacto>("select * from contactos where idEvento = " + id);
        }

        /// <summary>
        /// CreateTable leaves existing tables and their rows in place, so running this on every
        /// construction does not wipe data.
        /// </summary>
        public void CreateDB()
        {
            dbConnection.CreateTable<Usuario>();
            dbConnection.CreateTable<Contacto>();
            dbConnection.CreateTable<ListaBlanca>();
            dbConnection.CreateTable<Lectura>();
            dbConnection.CreateTable<Puerta>();
            dbConnection.CreateTable<Evento>();
            dbConnection.CreateTable<ConfiguracionLocal>();
            dbConnection.CreateTable<ConfiguracionCampos>();
        }

        /// <summary>
        /// Inserts a new row. For a type with a primary key, reusing an existing id makes SQLite
        /// reject the insert with an exception.
        /// </summary>
        public void Save<T>(T e)
        {
            dbConnection.Insert(e);
        }

        /// <summary>
        /// sqlite-net updates by primary key, so the object's type needs a [PrimaryKey] property.
        /// Evento, Puerta, ListaBlanca and ConfiguracionLocal have one.
        /// </summary>
        public void Update(object e)
        {
            dbConnection.Update(e);
        }


        /// <summary>
        /// Deletes every row with this username, which is bound as a parameter. If nothing matches,
        /// the table is unchanged.
        /// </summary>
        public void RemoveUsuario(string username)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " delete from usuarios where username = @username ";
            cmd.Bind("@username", username);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties the whole table for T. SyncHelper calls this before refilling a table from the
        /// server.
        /// </summary>
        public void RemoveAll<T>()
        {
            dbConnection.DeleteAll<T>();
        }

        /// <summary>
        /// Clearing every flag first and then setting one keeps at most one event selected. If
        /// evento.id matches no row, no event is selected and FindEventoSeleccionado returns null.
        /// </summary>
        public void Seleccionar (AccessControl.Model.Evento evento)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " update eventos set seleccionado = 0 ";
            cmd.ExecuteNonQuery();

            SQLiteCommand cmd2 = new SQLiteCommand(dbConnection);
            cmd2.CommandText = " update eventos set seleccionado = 1 where id = " + evento.id;
            cmd2.ExecuteNonQuery();
        }

        internal List<Puerta> FindPuertas()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from puertas ";

            return cmd.ExecuteQuery<Puerta>();
        }

        /// <summary>
        /// Same two steps as for events: reset every door to 0, then set this id to 1.
        /// </summary>
        public void Seleccionar(AccessControl.Model.Puerta puerta)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " update puertas set seleccionado = 0 ";
            cmd.ExecuteNonQuery();

            SQLiteCommand cmd2 = new SQLiteCommand(dbConnection);
            cmd2.CommandText = " update puertas set seleccionado = 1 where id = " + puerta.id;
            cmd2.ExecuteNonQuery();
        }

        /// <summary>
        /// Takes the first row flagged 1 and returns null when none is flagged.
        /// </summary>
        public Puerta FindPuertaSeleccionada()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from puertas where seleccionado = 1 ";

            List<Puerta> list = cmd.ExecuteQuery<Puerta>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first configuration row, or null when the table is empty, as it is after a
        /// sync whose server reply was empty.
        /// </summary>
        public ConfiguracionCampos FindConfiguracionCampos()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from configuracioncampos ";

            List<ConfiguracionCampos> list = cmd.ExecuteQuery<ConfiguracionCampos>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the credentials against the local usuarios table with both values bound. Returns
        /// the first match or null.
        /// </summary>
        public Usuario Login(string usuario, string clave)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from usuarios where username = @username and password = @password ";
            cmd.Bind("@username", usuario);
            cmd.Bind("@password", clave);

            List<AccessControl.Model.Usuario> list = cmd.ExecuteQuery<AccessControl.Model.Usuario>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        public Evento FindEventoSeleccionado()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from eventos where seleccionado = 1 ";

            List<Evento> list = cmd.ExecuteQuery<Evento>();
            if (list.Count > 0) {
                return list[0];
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Exact match on codigoIdentificacion. If several contacts share the code, only the first
        /// is returned.
        /// </summary>
        public Contacto FindContactoBy(string scanCode)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from contactos where codigoIdentificacion = @codigoIdentificacion ";
            cmd.Bind("@codigoIdentificacion", scanCode);

            List<Contacto> list = cmd.ExecuteQuery<Contacto>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Exact match on codigo. Null means the identifier has no ListaBlanca row.
        /// </summary>
        internal ListaBlanca FindListaBlanca(string identifier)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from ListaBlanca where codigo = @codigo";
            cmd.Bind("@codigo", identifier);

            List<ListaBlanca> list = cmd.ExecuteQuery<ListaBlanca>();
            if (list.Count > 0)
            {
                return list[0];
            }            else
            {
                return null;
            }
        }

        public List<Contacto> FindContactos()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from contactos ";

            return cmd.ExecuteQuery<Contacto>();
        }

        public List<Lectura> FindLecturas()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from lecturas ";

            return cmd.ExecuteQuery<Lectura>();
        }

        /// <summary>
        /// The subquery finds the latest fechaLectura for this contact and door in either
        /// direction, and the outer filter keeps that row only if its entrada matches. Example: an
        /// entry at 10:00 and an exit at 11:00, queried with entrada=true, give null, because the
        /// latest reading is the exit. max() compares fechaLectura as text, so the stored format
        /// decides the order.
        /// </summary>
        public Lectura FindLecturasBy(Contacto contacto, Puerta puerta, bool entrada)
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            StringBuilder sb = new StringBuilder();

            sb.Append(" select * ");
            sb.Append(" from lecturas ");
            sb.Append(" where idContacto = @idContacto and idPuerta = @idPuerta and entrada = @entrada ");
            sb.Append("   and fechaLectura = ( ");
            sb.Append("       select max(fechaLectura) ");
            sb.Append("       from lecturas  ");
            sb.Append("       where idContacto = @idContacto and idPuerta = @idPuerta ");
            sb.Append("   ) ");

            cmd.CommandText = sb.ToString();
            cmd.Bind("@idContacto", contacto.id);
            cmd.Bind("@idPuerta", puerta.id);
            cmd.Bind("@entrada", entrada);

            List<Lectura> list = cmd.ExecuteQuery<Lectura>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first row of usuarios, or null when no user is stored.
        /// </summary>
        public AccessControl.Model.Usuario FindUsuario()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from usuarios ";

            List<AccessControl.Model.Usuario> list = cmd.ExecuteQuery<AccessControl.Model.Usuario>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        public ConfiguracionLocal FindConfiguracionLocal()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select * from configuracionlocal ";

            List<ConfiguracionLocal> list = cmd.ExecuteQuery<ConfiguracionLocal>();
            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts contacts whose fechaLectura is null.
        /// </summary>
        private int GetTotalLeidos()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select count(*) from contactos where fechaLectura is null ";

            return cmd.ExecuteScalar<int>();
        }

        /// <summary>
        /// Counts all contacts. ExecuteScalar reads the single count value.
        /// </summary>
        public int GetTotalContactos()
        {
            SQLiteCommand cmd = new SQLiteCommand(dbConnection);
            cmd.CommandText = " select count(*) from contactos ";

            return cmd.ExecuteScalar<int>();
        }
    }
}
