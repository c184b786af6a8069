/*
 * Wraps a TGroup row as a named group. Its members come from TMember and its permission
 * assignments from TPermissionAssignment, and both collections are keyed by this group's _Id.
 */
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class Group : DescribedObject
	{
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TGroup; }
		}
		internal Group()
		{
			
		}
		/// <summary>
		/// Clears memberships and permission assignments so no link rows keep pointing at the
		/// group.
		/// </summary>
		internal override void Dispose()
		{
			Members.Clear();
			PermissionAssignments.Clear();
		}
		public Group(string Caption, string Description)
		{
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckCaption(Caption);
			CheckDescription(Description);
			ACDataSet.TGroupRow Row = AccessControlModule.Data.TGroup.NewTGroupRow();
			Row.Caption = Caption == "" ? null : Caption;
			Row.Description = Description;
			CreateObject(Row);
			_Id = Row.GroupID;
		}
		public StoreCollection<PermissionAssignment> PermissionAssignments
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return new StoreCollection<PermissionAssignment>(AccessControlModule.Data.TPermissionAssignment, "PermissionAssignmentID", "GroupID", _Id, typeof(PermissionAssignment), true, true);
			}
		}
		public StoreCollection<Account> Members
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return new StoreCollection<Account>(AccessControlModule.Data.TMember, "AccountID", "GroupID", _Id, typeof(Account), true, true);
			}
		}		
		/// <summary>
		/// Adds uniqueness to the base checks by an exact, case-sensitive comparison with every
		/// group's caption, so "Staff" and "staff" can both exist.
		/// </summary>
		protected override void CheckCaption(string Caption)
		{
			base.CheckCaption(Caption);
			foreach (Group Group in AccessControlModule.Groups)
				if (Group.Caption == Caption)
					throw new AccessControlException("Имя должно быть уникальным.");
		}
		/// <summary>
		/// Equality is by _Id, with two nulls equal; the constant hash stays consistent with it.
		/// </summary>
		public static bool operator ==(Group g1, Group g2)
		{
			if ((object)g1 == null && (object)g2 == null) return true;
			return (object)g1 != null && (object)g2 != null && g1._Id == g2._Id;
		}
		public static bool operator !=(Group g1, Group g2)
		{
			return !(g1 == g2);
		}
		public override int GetHashCode()
		{
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as Group);
		}
	}
}
