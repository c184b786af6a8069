/*
 * Wraps a TPermission row as a named permission; groups receive it through TPermissionAssignment
 * rows, and Account.PermissionGranted finds it by caption.
 */
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class Permission : DescribedObject
	{
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TPermission; }
		}
		internal Permission()
		{
			
		}
		/// <summary>
		/// Unlike Group, clears no link rows.
		/// </summary>
		internal override void Dispose()
		{
			
		}
		public Permission(string Caption, string Description)
		{
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckCaption(Caption);
			CheckDescription(Description);
			ACDataSet.TPermissionRow Row = AccessControlModule.Data.TPermission.NewTPermissionRow();
			Row.Caption = Caption == "" ? null : Caption;
			Row.Description = Description;
			CreateObject(Row);
			_Id = Row.PermissionID;			
		}
		/// <summary>
		/// Captions must be unique because Account.PermissionGranted looks permissions up by
		/// caption; the comparison is exact and case-sensitive.
		/// </summary>
		protected override void CheckCaption(string Caption)
		{
			base.CheckCaption(Caption);
			foreach (Permission Permission in AccessControlModule.Permissions)
				if (Permission.Caption == Caption)
					throw new AccessControlException("Имя должно быть уникальным.");
		}
		/// <summary>
		/// Equality is by _Id, with two nulls equal; the constant hash stays consistent with it.
		/// </summary>
		public static bool operator ==(Permission p1, Permission p2)
		{
			if ((object)p1 == null && (object)p2 == null) return true;
			return (object)p1 != null && (object)p2 != null && p1._Id == p2._Id;
		}
		public static bool operator !=(Permission p1, Permission p2)
		{
			return !(p1 == p2);
		}
		public override int GetHashCode()
		{
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as Permission);
		}
	}
}
