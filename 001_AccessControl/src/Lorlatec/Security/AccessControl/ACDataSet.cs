/*
 * Holds the access-control store in memory as ADO.NET tables and provides the PostgreSQL adapters
 * that load and save it. The data set holds four entity tables keyed by an auto-increment decimal
 * ID, a member table keyed by the (GroupID, AccountID) pair, and two assignment tables. Relations
 * join them: they reject link rows that point at missing rows and cascade deletes. Typed row
 * classes give named access to columns and map null strings and byte arrays to DBNull. Each
 * adapter reads its table with select * and has an Npgsql command builder generate the insert,
 * update and delete statements, so table and column names must match the database.
 */
using System;
using System.Data;
using Npgsql;

namespace Lorlatec.Security.AccessControl
{
	/// <summary>
	/// The typed data set that holds every table of the access-control store. Each ID column counts
	/// up from the highest ID loaded, so a new row's ID is already its key in the data source.
	/// </summary>
	public class ACDataSet : DataSet
	{
		/// <summary>
		/// All seven tables are added before any relation, because Relate looks its columns up
		/// through the tables. The ID tables build their own columns, while TMember, which has no
		/// ID column, is built here.
		/// </summary>
		public ACDataSet()
		{
			DataSetName = "ACDataSet";
			Tables.Add(TAccount = new TAccountDataTable());
			Tables.Add(TGroup = new TGroupDataTable());
			Tables.Add(TPermission = new TPermissionDataTable());
			Tables.Add(TRequisite = new TRequisiteDataTable());
			// TMember's key is the pair of columns, so adding the same account to the same group
			// twice throws ConstraintException.
			Tables.Add(TMember = new DataTable("TMember"));
			TMember.Columns.Add("GroupID", typeof(decimal));
			TMember.Columns.Add("AccountID", typeof(decimal));
			TMember.PrimaryKey = new DataColumn[] { TMember.Columns["GroupID"], TMember.Columns["AccountID"] };
			Tables.Add(TPermissionAssignment = new TPermissionAssignmentDataTable());
			Tables.Add(TRequisiteAssignment = new TRequisiteAssignmentDataTable());
			// Deleting an account, group, permission or requisite deletes the rows that link to it.
			Relate(TGroup, TMember, "GroupID");
			Relate(TAccount, TMember, "AccountID");
			Relate(TGroup, TPermissionAssignment, "GroupID");
			Relate(TPermission, TPermissionAssignment, "PermissionID");
			Relate(TAccount, TRequisiteAssignment, "AccountID");
			Relate(TRequisite, TRequisiteAssignment, "RequisiteID");
		}
		public TAccountDataTable TAccount { get; }
		public TGroupDataTable TGroup { get; }
		public TPermissionDataTable TPermission { get; }
		public TRequisiteDataTable TRequisite { get; }
		public DataTable TMember { get; }
		public TPermissionAssignmentDataTable TPermissionAssignment { get; }
		public TRequisiteAssignmentDataTable TRequisiteAssignment { get; }

		/// <summary>
		/// Adding a relation from columns also adds a foreign-key constraint, so a child row whose
		/// ID has no parent row is rejected. The relation's name joins the two table names, for
		/// example "TGroupTMember".
		/// </summary>
		void Relate(DataTable Parent, DataTable Child, string Column)
		{
			Relations.Add(Parent.TableName + Child.TableName, Parent.Columns[Column], Child.Columns[Column]);
		}
		/// <summary>
		/// Columns holds flat name/type pairs: ("Login", typeof(string), "Password",
		/// typeof(string)) adds two string columns, and an odd count makes Columns[i + 1] throw
		/// IndexOutOfRangeException.
		/// </summary>
		static void AddColumns(DataTable Table, string Id, params object[] Columns)
		{
			// The ID column is the sole primary key, which Rows.Find, Fill's refresh of existing
			// rows and the adapters' generated commands rely on.
			DataColumn IdColumn = Table.Columns.Add(Id, typeof(decimal));
			IdColumn.AutoIncrement = true;
			IdColumn.AutoIncrementSeed = 1;
			Table.PrimaryKey = new DataColumn[] { IdColumn };
			for (int i = 0; i < Columns.Length; i += 2)
				Table.Columns.Add((string)Columns[i], (Type)Columns[i + 1]);
		}

		public class TAccountDataTable : DataTable
		{
			internal TAccountDataTable() : base("TAccount")
			{
				AddColumns(this, "AccountID", "Login", typeof(string), "Password", typeof(string), "Privilege", typeof(int), "WorkerID", typeof(decimal), "Tag", typeof(byte[]));
			}
			public TAccountRow NewTAccountRow() { return (TAccountRow)NewRow(); }
			/// <summary>
			/// Both overrides make NewRow and Fill build TAccountRow objects, which the cast in
			/// NewTAccountRow relies on. Each table class below repeats this for its own row class.
			/// </summary>
			protected override Type GetRowType() { return typeof(TAccountRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TAccountRow(Builder); }
		}
		public class TAccountRow : DataRow
		{
			internal TAccountRow(DataRowBuilder Builder) : base(Builder) { }
			/// <summary>
			/// The ID has no setter: NewRow fills the auto-increment column, for example with 1 for
			/// the first row of an empty table.
			/// </summary>
			public decimal AccountID { get { return (decimal)this["AccountID"]; } }
			/// <summary>
			/// Null round-trips through DBNull: setting null stores DBNull.Value, and the as-cast
			/// reads DBNull back as null. Password and Tag work the same way.
			/// </summary>
			public string Login { get { return this["Login"] as string; } set { this["Login"] = (object)value ?? DBNull.Value; } }
			public string Password { get { return this["Password"] as string; } set { this["Password"] = (object)value ?? DBNull.Value; } }
			/// <summary>
			/// Privilege and WorkerID are cast directly, so they must be set before they are read:
			/// a column that was never set holds DBNull, and the cast throws InvalidCastException.
			/// </summary>
			public int Privilege { get { return (int)this["Privilege"]; } set { this["Privilege"] = value; } }
			public decimal WorkerID { get { return (decimal)this["WorkerID"]; } set { this["WorkerID"] = value; } }
			public byte[] Tag { get { return this["Tag"] as byte[]; } set { this["Tag"] = (object)value ?? DBNull.Value; } }
		}

		/// <summary>
		/// Shared by the group, permission and requisite rows, whose tables all add Caption and
		/// Description. On a row whose table lacks these columns, the indexer throws
		/// ArgumentException.
		/// </summary>
		public class DescribedRow : DataRow
		{
			internal DescribedRow(DataRowBuilder Builder) : base(Builder) { }
			public string Caption { get { return this["Caption"] as string; } set { this["Caption"] = (object)value ?? DBNull.Value; } }
			public string Description { get { return this["Description"] as string; } set { this["Description"] = (object)value ?? DBNull.Value; } }
		}
		public class TGroupDataTable : DataTable
		{
			internal TGroupDataTable() : base("TGroup")
			{
				AddColumns(this, "GroupID", "Caption", typeof(string), "Description", typeof(string));
			}
			public TGroupRow NewTGroupRow() { return (TGroupRow)NewRow(); }
			protected override Type GetRowType() { return typeof(TGroupRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TGroupRow(Builder); }
		}
		public class TGroupRow : DescribedRow
		{
			internal TGroupRow(DataRowBuilder Builder) : base(Builder) { }
			public decimal GroupID { get { return (decimal)this["GroupID"]; } }
		}
		public class TPermissionDataTable : DataTable
		{
			internal TPermissionDataTable() : base("TPermission")
			{
				AddColumns(this, "PermissionID", "Caption", typeof(string), "Description", typeof(string));
			}
			public TPermissionRow NewTPermissionRow() { return (TPermissionRow)NewRow(); }
			protected override Type GetRowType() { return typeof(TPermissionRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TPermissionRow(Builder); }
		}
		public class TPermissionRow : DescribedRow
		{
			internal TPermissionRow(DataRowBuilder Builder) : base(Builder) { }
			public decimal PermissionID { get { return (decimal)this["PermissionID"]; } }
		}
		public class TRequisiteDataTable : DataTable
		{
			internal TRequisiteDataTable() : base("TRequisite")
			{
				AddColumns(this, "RequisiteID", "Caption", typeof(string), "Description", typeof(string));
			}
			public TRequisiteRow NewTRequisiteRow() { return (TRequisiteRow)NewRow(); }
			protected override Type GetRowType() { return typeof(TRequisiteRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TRequisiteRow(Builder); }
		}
		public class TRequisiteRow : DescribedRow
		{
			internal TRequisiteRow(DataRowBuilder Builder) : base(Builder) { }
			public decimal RequisiteID { get { return (decimal)this["RequisiteID"]; } }
		}
		public class TPermissionAssignmentDataTable : DataTable
		{
			internal TPermissionAssignmentDataTable() : base("TPermissionAssignment")
			{
				// Only the assignment ID is unique, so the same group and permission pair may
				// appear in several rows, even with different IsGranted values.
				AddColumns(this, "PermissionAssignmentID", "GroupID", typeof(decimal), "PermissionID", typeof(decimal), "IsGranted", typeof(bool));
			}
			public TPermissionAssignmentRow NewTPermissionAssignmentRow() { return (TPermissionAssignmentRow)NewRow(); }
			protected override Type GetRowType() { return typeof(TPermissionAssignmentRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TPermissionAssignmentRow(Builder); }
		}
		public class TPermissionAssignmentRow : DataRow
		{
			internal TPermissionAssignmentRow(DataRowBuilder Builder) : base(Builder) { }
			public decimal PermissionAssignmentID { get { return (decimal)this["PermissionAssignmentID"]; } }
			public decimal GroupID { get { return (decimal)this["GroupID"]; } set { this["GroupID"] = value; } }
			public decimal PermissionID { get { return (decimal)this["PermissionID"]; } set { this["PermissionID"] = value; } }
			public bool IsGranted { get { return (bool)this["IsGranted"]; } set { this["IsGranted"] = value; } }
		}
		public class TRequisiteAssignmentDataTable : DataTable
		{
			internal TRequisiteAssignmentDataTable() : base("TRequisiteAssignment")
			{
				// As with permission assignments, only the ID is unique, so an account may hold
				// the same requisite in more than one row, each with its own Data.
				AddColumns(this, "RequisiteAssignmentID", "AccountID", typeof(decimal), "RequisiteID", typeof(decimal), "Data", typeof(string));
			}
			public TRequisiteAssignmentRow NewTRequisiteAssignmentRow() { return (TRequisiteAssignmentRow)NewRow(); }
			protected override Type GetRowType() { return typeof(TRequisiteAssignmentRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new TRequisiteAssignmentRow(Builder); }
		}
		public class TRequisiteAssignmentRow : DataRow
		{
			internal TRequisiteAssignmentRow(DataRowBuilder Builder) : base(Builder) { }
			public decimal RequisiteAssignmentID { get { return (decimal)this["RequisiteAssignmentID"]; } }
			public decimal AccountID { get { return (decimal)this["AccountID"]; } set { this["AccountID"] = value; } }
			public decimal RequisiteID { get { return (decimal)this["RequisiteID"]; } set { this["RequisiteID"] = value; } }
			public string Data { get { return this["Data"] as string; } set { this["Data"] = (object)value ?? DBNull.Value; } }
		}
	}
}

namespace Lorlatec.Security.AccessControl.ACDataSetTableAdapters
{
	using Lorlatec.Security.AccessControl.Properties;

	/// <summary>
	/// Fills a table of the data set from the PostgreSQL table of the same name and writes its
	/// changed rows back, by key.
	/// </summary>
	public abstract class TableAdapter : IDisposable
	{
		readonly NpgsqlDataAdapter Adapter;
		readonly NpgsqlCommandBuilder Builder;

		protected TableAdapter(string TableName)
		{
			// The table name is double-quoted so PostgreSQL keeps its mixed case instead of
			// folding it to lower case. The connection string is read once, here, and the
			// connection is left closed, because Fill and Update open and close a closed
			// connection themselves.
			Adapter = new NpgsqlDataAdapter("select * from \"" + TableName + "\"", new NpgsqlConnection(Settings.ConnectionString));
			// The builder derives the insert, update and delete commands from the select.
			// OverwriteChanges makes updates and deletes match on the primary key alone, so the
			// last write wins, and a database table without a primary key makes Update throw for
			// changed or deleted rows.
			Builder = new NpgsqlCommandBuilder(Adapter) { ConflictOption = ConflictOption.OverwriteChanges };
		}
		/// <summary>
		/// Because the DataTable has a primary key, rows that are already loaded are refreshed in
		/// place rather than duplicated. The count is the number of rows Fill added or refreshed.
		/// </summary>
		public int Fill(DataTable Table)
		{
			return Adapter.Fill(Table);
		}
		/// <summary>
		/// Only Added, Modified and Deleted rows are sent; each successful row is accepted, and the
		/// count is the number of rows written.
		/// </summary>
		public int Update(DataRow[] Rows)
		{
			return Adapter.Update(Rows);
		}
		/// <summary>
		/// Disposing the adapter does not dispose its command's connection, so the connection is
		/// disposed here explicitly.
		/// </summary>
		public void Dispose()
		{
			Builder.Dispose();
			Adapter.SelectCommand.Connection.Dispose();
			Adapter.Dispose();
		}
	}
	/// <summary>
	/// Each subclass binds one database table whose name matches the data set's table of the same
	/// name.
	/// </summary>
	public class TAccountTableAdapter : TableAdapter { public TAccountTableAdapter() : base("TAccount") { } }
	public class TGroupTableAdapter : TableAdapter { public TGroupTableAdapter() : base("TGroup") { } }
	public class TPermissionTableAdapter : TableAdapter { public TPermissionTableAdapter() : base("TPermission") { } }
	public class TRequisiteTableAdapter : TableAdapter { public TRequisiteTableAdapter() : base("TRequisite") { } }
	public class TMemberTableAdapter : TableAdapter { public TMemberTableAdapter() : base("TMember") { } }
	public class TPermissionAssignmentTableAdapter : TableAdapter { public TPermissionAssignmentTableAdapter() : base("TPermissionAssignment") { } }
	public class TRequisiteAssignmentTableAdapter : TableAdapter { public TRequisiteAssignmentTableAdapter() : base("TRequisiteAssignment") { } }
}
