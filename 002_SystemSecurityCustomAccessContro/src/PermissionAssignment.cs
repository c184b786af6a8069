namespace System.Security.CustomAccessControl
{
	public sealed class PermissionAssignment : Element
	{
		/// <summary>
		/// OwnerGroup must be non-null: its connection becomes this assignment's connection.
		/// </summary>
		public PermissionAssignment(Permission Permission, bool IsGranted, Group OwnerGroup) :
			base(OwnerGroup.OwnerConnection)
		{
		}

		public Permission Permission { get; }

		/// <summary>
		/// True grants the permission, false denies it.
		/// </summary>
		public bool IsGranted { get; }

		public Group OwnerGroup { get; }
	}
}
