/*
 * A captioned group that holds permission assignments and a member list of accounts, which accepts
 * new accounts through Add.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class Group : CaptionElement
	{
		public Group(string Caption, string Description, Connection OwnerConnection) :
			base(Caption, Description, OwnerConnection)
		{
		}

		public Collection<PermissionAssignment> PermissionAssignments { get; }

		public AddingCollection<Account> Members { get; }
	}
}
