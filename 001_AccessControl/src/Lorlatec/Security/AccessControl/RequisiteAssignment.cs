/*
 * Wraps one row of the module's TRequisiteAssignment table, which ties an account to a requisite
 * with a Data string. The object keeps only _Id and finds its row again on every property read,
 * after checking expiration and read access. The public constructor runs the module's checks,
 * fills a new row and hands it to CreateObject, then keeps the row's auto-assigned ID. Equality
 * compares IDs, so two wrappers of the same row are equal.
 */
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class RequisiteAssignment : StoreObject
	{
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TRequisiteAssignment; }
		}
		/// <summary>
		/// The parameterless constructor leaves _Id for the caller to set; StoreCollection reaches
		/// it through Activator with nonPublic set to true.
		/// </summary>
		internal RequisiteAssignment()
		{

		}
		/// <summary>
		/// Nothing is owned by an assignment, so a non-link collection's Remove or Clear only has
		/// to delete the row.
		/// </summary>
		internal override void Dispose()
		{

		}
		/// <summary>
		/// OwnerAccount must be non-null: the value belongs to that account.
		/// </summary>
		public RequisiteAssignment(Requisite Requisite, string Data, Account OwnerAccount)
		{
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckExpiration(Requisite);
			CheckExpiration(OwnerAccount);
			ACDataSet.TRequisiteAssignmentRow Row = AccessControlModule.Data.TRequisiteAssignment.NewTRequisiteAssignmentRow();
			Row.AccountID = OwnerAccount._Id;
			Row.RequisiteID = Requisite._Id;
			Row.Data = Data;
			CreateObject(Row);
			_Id = Row.RequisiteAssignmentID;
		}
		ACDataSet.TRequisiteAssignmentRow Row
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				// Find looks up the ID by primary key and gives null when no row has it; the
				// properties below then throw NullReferenceException.
				return Table.Rows.Find(_Id) as ACDataSet.TRequisiteAssignmentRow;
			}
		}

		public Requisite Requisite
		{
			// Each read returns a new wrapper, so compare the results with == rather than by
			// reference.
			get { return new Requisite() { _Id = Row.RequisiteID }; }
		}

		public string Data
		{
			get { return Row.Data; }
		}

		public Account OwnerAccount
		{
			get { return new Account() { _Id = Row.AccountID }; }
		}
		/// <summary>
		/// Two nulls are equal, one null is never equal, and otherwise IDs decide, so wrappers of
		/// row 7 made at different times compare equal.
		/// </summary>
		public static bool operator ==(RequisiteAssignment r1, RequisiteAssignment r2)
		{
			if ((object)r1 == null && (object)r2 == null) return true;
			return (object)r1 != null && (object)r2 != null && r1._Id == r2._Id;
		}
		public static bool operator !=(RequisiteAssignment r1, RequisiteAssignment r2)
		{
			return !(r1 == r2);
		}
		/// <summary>
		/// A constant hash stays consistent with ID-based Equals, but every instance lands in the
		/// same hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as RequisiteAssignment);
		}
	}
}
