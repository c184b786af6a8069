/*
 * Platform hook, resolved through DependencyService, that opens DatabaseManager's SQLite
 * connection.
 */
using SQLite;

namespace AccessControl.SQL
{
    public interface IDBInterface
    {
        SQLiteConnection CreateConnection();
    }
}
