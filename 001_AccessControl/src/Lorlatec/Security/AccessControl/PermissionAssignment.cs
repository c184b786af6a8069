/*
 * Represents one stored link between a group and a permission, with a flag saying whether the
 * permission is granted or denied. The public constructor runs the module and expiration checks,
 * fills a new table row, passes it to CreateObject, and keeps only the row's key in _Id. Every
 * property then reads through Row, which repeats the checks and finds the row by that key.
 * Equality compares only the keys.
 */
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class PermissionAssignment : StoreObject
	{
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TPermissionAssignment; }
		}
		internal PermissionAssignment()
		{

		}
		internal override void Dispose()
		{

		}
		/// <summary>
		/// OwnerGroup must be non-null: the assignment applies to its members.
		/// </summary>
		public PermissionAssignment(Permission Permission, bool IsGranted, Group OwnerGroup)
		{
			// All checks run before the row is built, so a failed check leaves the table
			// untouched.
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckExpiration(Permission);
			CheckExpiration(OwnerGroup);
			ACDataSet.TPermissionAssignmentRow Row = AccessControlModule.Data.TPermissionAssignment.NewTPermissionAssignmentRow();
			Row.GroupID = OwnerGroup._Id;
			Row.PermissionID = Permission._Id;
			Row.IsGranted = IsGranted;
			CreateObject(Row);
			_Id = Row.PermissionAssignmentID;
		}
		ACDataSet.TPermissionAssignmentRow Row
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				// The row is looked up by key on every read, so values follow the current table
				// instead of a copy.
				return Table.Rows.Find(_Id) as ACDataSet.TPermissionAssignmentRow;
			}
		}

		public Permission Permission
		{
			// Each call returns a new handle that carries only the key, so compare handles with ==
			// rather than by reference.
			get { return new Permission() { _Id = Row.PermissionID }; }
		}

		public bool IsGranted
		{
			get { return Row.IsGranted; }
		}

		public Group OwnerGroup
		{
			get { return new Group() { _Id = Row.GroupID }; }
		}
		public static bool operator ==(PermissionAssignment a1, PermissionAssignment a2)
		{
			// The object casts keep these null tests from calling this operator again.
			if ((object)a1 == null && (object)a2 == null) return true;
			return (object)a1 != null && (object)a2 != null && a1._Id == a2._Id;
		}
		public static bool operator !=(PermissionAssignment a1, PermissionAssignment a2)
		{
			return !(a1 == a2);
		}
		public override int GetHashCode()
		{
			// A constant hash is consistent with key-based equality, because equal keys always
			// give the same hash.
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as PermissionAssignment);
		}
	}
}
