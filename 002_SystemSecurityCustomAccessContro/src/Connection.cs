/*
 * Gathers a session's accounts, groups, permissions and requisites and offers Connect, Update and
 * Discard. These methods have empty bodies, and the get-only collections are not assigned here.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class Connection
	{
		public void Connect(string Login, string Password, string ConnectionString)
		{
		}

		public bool IsConnected { get; }

		public Account Owner { get; }

		public Collection<Account> Accounts { get; }

		public Collection<Group> Groups { get; }

		public Collection<Permission> Permissions { get; }

		public Collection<Requisite> Requisites { get;}

		public void Update()
		{
		}

		public void Discard()
		{
		}
	}
}
