/*
 * Wraps a TRequisite row as a named requisite with a unique caption and an optional description.
 */
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class Requisite : DescribedObject
	{
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TRequisite; }
		}
		internal Requisite()
		{
			
		}
		/// <summary>
		/// Unlike Account and Group, clears no link rows.
		/// </summary>
		internal override void Dispose()
		{
			
		}
		public Requisite(string Caption, string Description)
		{
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckCaption(Caption);
			CheckDescription(Description);
			ACDataSet.TRequisiteRow Row = AccessControlModule.Data.TRequisite.NewTRequisiteRow();
			Row.Caption = Caption == "" ? null : Caption;
			Row.Description = Description;			
			CreateObject(Row);
			_Id = Row.RequisiteID;
		}
		/// <summary>
		/// Adds an exact, case-sensitive unique-caption rule to the base length checks; enumerating
		/// Requisites requires an administrative current user.
		/// </summary>
		protected override void CheckCaption(string Caption)
		{
			base.CheckCaption(Caption);
			foreach (Requisite Requisite in AccessControlModule.Requisites)
				if (Requisite.Caption == Caption)
					throw new AccessControlException("Имя должно быть уникальным.");
		}
		/// <summary>
		/// Two requisites are equal when both are null or when they share _Id.
		/// </summary>
		public static bool operator ==(Requisite r1, Requisite r2)
		{
			if ((object)r1 == null && (object)r2 == null) return true;
			return (object)r1 != null && (object)r2 != null && r1._Id == r2._Id;
		}
		public static bool operator !=(Requisite r1, Requisite r2)
		{
			return !(r1 == r2);
		}
		public override int GetHashCode()
		{
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as Requisite);
		}
	}
}
