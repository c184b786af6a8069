/*
 * Wraps one TAccount row, found by _Id, as an account with a login, password, privilege flag,
 * worker id, serialized tag and links to groups and requisite assignments. Each accessor calls
 * CheckExpiration, then a permission check against AccessControlModule.UserAccount, and works on
 * the row in AccessControlModule.Data. PermissionGranted combines group memberships with the
 * groups' permission assignments to answer an access question by permission caption.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	public class Account : StoreObject
	{		
		internal override DataTable Table
		{
			get { return AccessControlModule.Data.TAccount; }
		}
		internal Account()
		{
			
		}
		/// <summary>
		/// Refuses to remove the logged-in account, then clears its group memberships and requisite
		/// assignments.
		/// </summary>
		internal override void Dispose()
		{
			if (_Id == AccessControlModule.UserAccount._Id)
				throw new AccessControlException("Не разрешается удалять собственную учётную запись.");
			Groups.Clear();
			RequisiteAssignments.Clear();
		}
		/// <summary>
		/// Administrators may read any account; others may read only their own.
		/// </summary>
		void CheckReadingOthers()
		{
			if (!AccessControlModule.UserAccount.IsAdministrative && AccessControlModule.UserAccount._Id != _Id)
				throw new AccessControlException("Нет полномочий читать это свойство.");
		}
		/// <summary>
		/// Uniqueness is an exact, case-sensitive match that skips this account; enumerating
		/// Accounts requires an administrative current user.
		/// </summary>
		void CheckLogin(string Login)
		{
			if (Login == null || Login == "")
				throw new AccessControlException("Логин не может быть пустым.");
			if (Login.Length > 50)
				throw new AccessControlException("Логин не может быть длиннее 50 символов.");
			foreach (Account Account in AccessControlModule.Accounts)
				if (Account.Login == Login && Account != this)
					throw new AccessControlException("Логин должен быть уникальным.");
		}
		static void CheckPassword(string Password)
		{
			if (Password != null && Password.Length > 50)
				throw new AccessControlException("Пароль не может быть длиннее 50 символов.");			
		}
		void CheckWorkerId(decimal WorkerId)
		{
			foreach (Account Account in AccessControlModule.Accounts)
				if (Account.WorkerId == WorkerId)
					throw new AccessControlException("Идентификатор рабочего должен быть уникальным.");
		}
		/// <summary>
		/// All validation runs before a row exists. A null password is stored as empty, so
		/// LoginUser accepts null or empty for it, and the flag becomes Privilege 1 or 0.
		/// </summary>
		public Account(string Login, string Password, bool IsAdministrative, decimal WorkerId)
		{
			AccessControlModule.CheckAvailability();
			CheckCreation();
			CheckLogin(Login);
			CheckPassword(Password);
			CheckWorkerId(WorkerId);			
			ACDataSet.TAccountRow Row = AccessControlModule.Data.TAccount.NewTAccountRow();
			Row.Login = Login == "" ? null : Login;
			Row.Password = Password == null ? "" : Password;
			Row.Privilege = IsAdministrative ? 1 : 0;
			Row.WorkerID = WorkerId;
			CreateObject(Row);
			_Id = Row.AccountID;
		}
		public string Login
		{
			get
			{
				CheckExpiration();
				CheckReadingOthers();
				return (Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Login;
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				CheckLogin(value);
				SetProperty(Table.Rows.Find(_Id), "Login", value == "" ? null : value);
			}
		}
		public string Password
		{
			get
			{
				CheckExpiration();
				CheckReadingOthers();
				return (Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Password;
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				CheckPassword(value);
				SetProperty(Table.Rows.Find(_Id), "Password", value == null ? "" : value);
			}
		}
		public bool IsAdministrative
		{
			get
			{
				CheckExpiration();
				bool Result = (Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Privilege != 0;
				// Reads the current user's row directly, because UserAccount.IsAdministrative
				// would reenter this getter without end. Non-administrators may read only their
				// own flag.
				if (((Table.Rows.Find(AccessControlModule.UserAccount._Id) as ACDataSet.TAccountRow).Privilege == 0) &&
					AccessControlModule.UserAccount._Id != _Id)
				throw new AccessControlException("Нет полномочий читать это свойство.");
				return Result;
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				// Keeps the logged-in administrator from changing their own account type.
				if (AccessControlModule.UserAccount._Id == _Id)
					throw new AccessControlException("Администратору не разрешается менять тип своей учётной записи.");
				SetProperty(Table.Rows.Find(_Id), "Privilege", value ? 1 : 0);
			}
		}
		public StoreCollection<Group> Groups
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return new StoreCollection<Group>(AccessControlModule.Data.TMember, "GroupID", "AccountID", _Id, typeof(Group), true, true);
			}
		}
		public StoreCollection<RequisiteAssignment> RequisiteAssignments
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return new StoreCollection<RequisiteAssignment>(AccessControlModule.Data.TRequisiteAssignment, "RequisiteAssignmentID", "AccountID", _Id, typeof(RequisiteAssignment), false, true);
			}
		}
		/// <summary>
		/// Stored as BinaryFormatter bytes in the Tag column; null is kept as a null column and
		/// read back as null.
		/// </summary>
		public object Tag
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				BinaryFormatter Formatter = new BinaryFormatter();
				MemoryStream Stream = new MemoryStream();
				byte[] TagArray = (Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Tag;
				if (TagArray == null) return null;
				Stream.Write(TagArray, 0, TagArray.Length);
				Stream.Position = 0;
				return Formatter.Deserialize(Stream);
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				if (value == null)
				{
					(Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Tag = null;
					return;
				}
				BinaryFormatter Formatter = new BinaryFormatter();
				MemoryStream Stream = new MemoryStream();
				Formatter.Serialize(Stream, value);
				byte[] TagArray = new byte[Stream.Length];
				Stream.Position = 0;
				Stream.Read(TagArray, 0, TagArray.Length);
				(Table.Rows.Find(_Id) as ACDataSet.TAccountRow).Tag = TagArray;
			}
		}
		/// <summary>
		/// Counts only non-deleted groups that have a non-deleted TMember row for this account.
		/// Among those groups' assignments whose permission caption matches, one denial returns
		/// false at once, while a grant only sets Result. If no assignment matches, the result is
		/// also false. Example: group A grants "Edit" and group B denies it, giving false in either
		/// order; A alone gives true. Only CheckExpiration guards the call.
		/// </summary>
		public bool PermissionGranted(string PermissionCaption)
		{
			CheckExpiration();
			bool Result = false;			
			foreach (DataRow GroupRow in AccessControlModule.Data.TGroup.Rows)
			{
				if (GroupRow.RowState == DataRowState.Deleted) continue;				
				bool f = false;
				foreach (DataRow MemberRow in AccessControlModule.Data.TMember.Rows)
					if (MemberRow.RowState != DataRowState.Deleted && (decimal)MemberRow["GroupID"] == (decimal)GroupRow["GroupID"] && (decimal)MemberRow["AccountID"] == _Id)
					{
						f = true;
						break;
					}
				if (!f) continue;
				foreach (DataRow PermissionAssignmentRow in AccessControlModule.Data.TPermissionAssignment.Rows)
					if (PermissionAssignmentRow.RowState != DataRowState.Deleted && (decimal)PermissionAssignmentRow["GroupID"] == (decimal)GroupRow["GroupID"] && (AccessControlModule.Data.TPermission.Rows.Find(PermissionAssignmentRow["PermissionID"])["Caption"] as string) == PermissionCaption)
						if ((bool)PermissionAssignmentRow["IsGranted"])
							Result = true;
						else return false;
			}
			return Result;
		}
		public decimal WorkerId
		{
			get
			{
				CheckExpiration();
				CheckReadingOthers();
				return (Table.Rows.Find(_Id) as ACDataSet.TAccountRow).WorkerID;
			}
		}	
		/// <summary>
		/// Equal when both are null or both share _Id, so separate wrappers of one row compare
		/// equal; the constant hash stays consistent with this.
		/// </summary>
		public static bool operator ==(Account a1, Account a2)
		{
			if ((object)a1 == null && (object)a2 == null) return true;
			return (object)a1 != null && (object)a2 != null && a1._Id == a2._Id;
		}
		public static bool operator !=(Account a1, Account a2)
		{
			return !(a1 == a2);
		}
		public override int GetHashCode()
		{
			return 0;
		}
		public override bool Equals(object o)
		{
			return this == (o as Account);
		}
		/// <summary>
		/// Goes through the Login getter, so it throws when a non-administrator formats another
		/// account.
		/// </summary>
		public override string ToString()
		{
			return Login;
		}
	}
}
