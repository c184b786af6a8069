/*
 * Describes a connection's user account, with a login, password, privilege flag, groups, requisite
 * values and a tag. As written, each getter returns a fixed value and each setter ignores its
 * input.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class Account : Element
	{
		public Account(string Login, string Password, bool IsPrivileged, Connection OwnerConnection) :
			base(OwnerConnection)
		{
		}

		public string Login
		{
			get { return null; }
			set { }
		}

		public string Password
		{
			get { return null; }
			set { }
		}

		public bool IsPrivileged
		{
			get { return false; }
			set { }
		}

		public AddingCollection<Group> Groups { get; }

		public Collection<RequisiteValue> RequisiteValues { get; }

		public object Tag
		{
			get { return null; }
			set { }
		}

		public bool PermissionGranted(string PermissionCaption)
		{
			// Returns false for every caption.
			return false;
		}
	}
}
