namespace Lorlatec.Security.AccessControl.Properties
{
	public static class Settings
	{
		/// <summary>
		/// The database that the table adapters fill from and update; by default a PostgreSQL on this machine.
		/// </summary>
		public static string ConnectionString = "Host=127.0.0.1;Port=5432;Database=accesscontrol;Username=postgres;Password=postgres";
	}
}
