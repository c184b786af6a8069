/*
 * Holds the process-wide access-control state: one in-memory ACDataSet filled by seven table
 * adapters, and the account logged in against it. Initialize loads every table. LoginUser matches
 * a login and password against the loaded accounts. The entity classes then read and change rows
 * in Data, guarded by the Check methods here. Update writes pending changes back table by table,
 * and Discard rolls them back. All state is static, so Initialize must run before anything else,
 * and calling it again frees and reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;

namespace Lorlatec.Security.AccessControl
{	
	public class AccessControlModule
	{		
		/// <summary>
		/// The logged-in account, or null when no one is logged in; only its _Id is set here, and
		/// every other property is read from Data.
		/// </summary>
		static Account _UserAccount;
		static ACDataSet _Data;

		static ACDataSetTableAdapters.TGroupTableAdapter _TGroupAdapter;
		static ACDataSetTableAdapters.TMemberTableAdapter _TMemberAdapter;
		static ACDataSetTableAdapters.TAccountTableAdapter _TAccountAdapter;
		static ACDataSetTableAdapters.TRequisiteTableAdapter _TRequisiteAdapter;
		static ACDataSetTableAdapters.TPermissionTableAdapter _TPermissionAdapter;
		static ACDataSetTableAdapters.TRequisiteAssignmentTableAdapter _TRequisiteAssignmentAdapter;
		static ACDataSetTableAdapters.TPermissionAssignmentTableAdapter _TPermissionAssignmentAdapter;
				
		internal static void CheckInitialization()
		{
			if (!IsInitialized)
				throw new AccessControlException("AccessControlModule не инициализирован.");
		}
		internal static void CheckAuthorization()
		{
			if (UserAccount == null)
				throw new AccessControlException("Не авторизована ни одна учётная запись.");
		}
		internal static void CheckAvailability()
		{
			CheckInitialization();
			CheckAuthorization();
		}
		/// <summary>
		/// CheckReading, CheckModification and CheckOperation read UserAccount, so they expect
		/// CheckAvailability to have passed first; each admits only an administrative account.
		/// </summary>
		internal static void CheckReading()
		{
			if (!UserAccount.IsAdministrative)
				throw new AccessControlException("Нет полномочий читать это свойство.");
		}
		internal static void CheckModification()
		{
			if (!UserAccount.IsAdministrative)
				throw new AccessControlException("Нет полномочий модифицировать это свойство.");
		}
		internal static void CheckOperation()
		{
			if (!UserAccount.IsAdministrative)
				throw new AccessControlException("Нет полномочий производить эту операцию.");
		}

		/// <summary>
		/// Shared by every entity class, which finds its row here by id; null whenever the module
		/// is not initialized.
		/// </summary>
		internal static ACDataSet Data
		{
			get { return _Data; }
		}
		/// <summary>
		/// Matches against the loaded TAccount rows, so an account added but not yet saved can
		/// already log in. A null password counts as empty, as Account stores it. The first row
		/// matching both fields becomes the current account; with no match the current account is
		/// left as it was and an exception is thrown.
		/// </summary>
		public static void LoginUser(string Login, string Password)
		{
			CheckInitialization();
			if (Password == null) Password = "";
			foreach (ACDataSet.TAccountRow AccountRow in _Data.TAccount.Rows)
				if (AccountRow.Login == Login && AccountRow.Password == Password)
				{
					_UserAccount = new Account();
					_UserAccount._Id = AccountRow.AccountID;
					return;
				}
			throw new AccessControlException("Неправильный логин или пароль.");
		}
		public static void LogoutUser()
		{
			CheckAvailability();
			_UserAccount = null;
		}
		public static Account UserAccount
		{
			get { return _UserAccount; }
		}
		/// <summary>
		/// A repeated call frees the old state first, which logs the user out, and every table is
		/// refilled from the source, dropping unsaved changes.
		/// </summary>
		public static void Initialize()
		{
			if (IsInitialized) Free();
			_TGroupAdapter = new ACDataSetTableAdapters.TGroupTableAdapter();
			_TMemberAdapter = new ACDataSetTableAdapters.TMemberTableAdapter();			
			_TAccountAdapter = new ACDataSetTableAdapters.TAccountTableAdapter();
			_TRequisiteAdapter = new ACDataSetTableAdapters.TRequisiteTableAdapter();
			_TPermissionAdapter = new ACDataSetTableAdapters.TPermissionTableAdapter();
			_TRequisiteAssignmentAdapter = new ACDataSetTableAdapters.TRequisiteAssignmentTableAdapter();
			_TPermissionAssignmentAdapter = new ACDataSetTableAdapters.TPermissionAssignmentTableAdapter();
			_Data = new ACDataSet();
			_TGroupAdapter.Fill(_Data.TGroup);
			_TAccountAdapter.Fill(_Data.TAccount);
			_TMemberAdapter.Fill(_Data.TMember);
			_TRequisiteAdapter.Fill(_Data.TRequisite);
			_TPermissionAdapter.Fill(_Data.TPermission);
			_TRequisiteAssignmentAdapter.Fill(_Data.TRequisiteAssignment);
			_TPermissionAssignmentAdapter.Fill(_Data.TPermissionAssignment);
		}
		/// <summary>
		/// Requires an initialized module; nulling _Data is what makes IsInitialized false.
		/// </summary>
		public static void Free()
		{
			CheckInitialization();
			_UserAccount = null;
			_TGroupAdapter.Dispose();
			_TMemberAdapter.Dispose();			
			_TAccountAdapter.Dispose();
			_TRequisiteAdapter.Dispose();
			_TPermissionAdapter.Dispose();
			_TRequisiteAssignmentAdapter.Dispose();
			_TPermissionAssignmentAdapter.Dispose();
			_Data.Dispose();
			_Data = null;
		}
		public static bool IsInitialized
		{
			get { return _Data != null; }
		}
		/// <summary>
		/// Keeps only rows whose state equals State exactly, so Update can send one kind of change
		/// per adapter call.
		/// </summary>
		static DataRow[] GetRows(DataTable Table, DataRowState State)
		{
			List<DataRow> Rows = new List<DataRow>();
			foreach (DataRow Row in Table.Rows)
				if (Row.RowState == State)
					Rows.Add(Row);
			return Rows.ToArray();
		}
		/// <summary>
		/// Requires an administrative account. Deletions run first: the link tables (TMember and
		/// the two assignment tables) go before the accounts, groups, permissions and requisites
		/// they reference. Additions follow in the reverse order, referenced tables first, and
		/// modifications come last. This keeps the rows a link row references in place whenever it
		/// is deleted or inserted. On success AcceptChanges marks every row unchanged.
		/// </summary>
		public static void Update()
		{					
			CheckAvailability();
			CheckOperation();			
			try
			{
				_TMemberAdapter.Update(GetRows(_Data.TMember, DataRowState.Deleted));
				_TPermissionAssignmentAdapter.Update(GetRows(_Data.TPermissionAssignment, DataRowState.Deleted));
				_TRequisiteAssignmentAdapter.Update(GetRows(_Data.TRequisiteAssignment, DataRowState.Deleted));
				_TAccountAdapter.Update(GetRows(_Data.TAccount, DataRowState.Deleted));
				_TGroupAdapter.Update(GetRows(_Data.TGroup, DataRowState.Deleted));
				_TPermissionAdapter.Update(GetRows(_Data.TPermission, DataRowState.Deleted));
				_TRequisiteAdapter.Update(GetRows(_Data.TRequisite, DataRowState.Deleted));
				_TRequisiteAdapter.Update(GetRows(_Data.TRequisite, DataRowState.Added));
				_TPermissionAdapter.Update(GetRows(_Data.TPermission, DataRowState.Added));
				_TGroupAdapter.Update(GetRows(_Data.TGroup, DataRowState.Added));				
				_TAccountAdapter.Update(GetRows(_Data.TAccount, DataRowState.Added));
				_TRequisiteAssignmentAdapter.Update(GetRows(_Data.TRequisiteAssignment, DataRowState.Added));
				_TPermissionAssignmentAdapter.Update(GetRows(_Data.TPermissionAssignment, DataRowState.Added));
				_TMemberAdapter.Update(GetRows(_Data.TMember, DataRowState.Added));				
				_TRequisiteAdapter.Update(GetRows(_Data.TRequisite, DataRowState.Modified));
				_TPermissionAdapter.Update(GetRows(_Data.TPermission, DataRowState.Modified));
				_TGroupAdapter.Update(GetRows(_Data.TGroup, DataRowState.Modified));
				_TAccountAdapter.Update(GetRows(_Data.TAccount, DataRowState.Modified));
				_TRequisiteAssignmentAdapter.Update(GetRows(_Data.TRequisiteAssignment, DataRowState.Modified));
				_TPermissionAssignmentAdapter.Update(GetRows(_Data.TPermissionAssignment, DataRowState.Modified));
				_TMemberAdapter.Update(GetRows(_Data.TMember, DataRowState.Modified));
				_Data.AcceptChanges();
			}
			catch (Exception ex)
			{
				// The reload keeps the logged-in account; should the reload fail as well, the save's
				// own error is still the one reported.
				Account User = _UserAccount;
				// Initialize refills every table from the source, so every unsaved change is lost,
				// not only the one that failed.
				try
				{
					Initialize();
					_UserAccount = User;
				}
				catch
				{
				}
				throw new AccessControlException("Ошибка синхронизации с источником данных", ex);
			}			
		}
		/// <summary>
		/// Rolls every table back to its state at the last load or successful Update.
		/// </summary>
		public static void Discard()
		{
			CheckAvailability();
			CheckOperation();
			_Data.RejectChanges();
		}
		public static bool HasChanges
		{
			get { return _Data.HasChanges(); }
		}
		/// <summary>
		/// Each read builds a fresh StoreCollection over the table after requiring a logged-in
		/// administrative account; Permissions, Groups and Requisites follow the same pattern.
		/// </summary>
		public static StoreCollection<Account> Accounts
		{
			get
			{
				CheckAvailability();
				CheckReading();
				return new StoreCollection<Account>(_Data.TAccount, "AccountID", null, 0, typeof(Account), false, false);
			}
		}
		public static StoreCollection<Permission> Permissions
		{
			get
			{
				CheckAvailability();
				CheckReading();
				return new StoreCollection<Permission>(_Data.TPermission, "PermissionID", null, 0, typeof(Permission), false, true);
			}
		}
		public static StoreCollection<Group> Groups
		{
			get
			{
				CheckAvailability();
				CheckReading();
				return new StoreCollection<Group>(_Data.TGroup, "GroupID", null, 0, typeof(Group), false, true);
			}
		}
		public static StoreCollection<Requisite> Requisites
		{
			get
			{
				CheckAvailability();
				CheckReading();
				return new StoreCollection<Requisite>(_Data.TRequisite, "RequisiteID", null, 0, typeof(Requisite), false, true);
			}
		}
	}	
}
