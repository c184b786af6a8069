/*
 * Presents the rows of one DataTable as a collection of store objects without keeping any items.
 * Each access scans Table.Rows again, skips deleted rows and rows of other owners, and wraps each
 * match in a new T whose _Id is taken from IdColumn. IsLink allows Add, which inserts an owner and
 * item row; IsRemovable allows Remove and Clear, which delete rows and, outside link tables,
 * dispose the item first. Changes only touch the in-memory table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Lorlatec.Security.AccessControl
{
	/// <summary>
	/// The stored objects of one table that belong to one owner: the rows whose owner column holds
	/// the owner's ID, or every row when there is no owner column. In a link collection each row
	/// only links the owner to the item, so removing an item deletes the link and not the item.
	/// </summary>
	public class StoreCollection<T> : IEnumerable<T> where T : StoreObject
	{
		readonly DataTable Table;
		readonly string IdColumn;
		readonly string OwnerColumn;
		readonly decimal OwnerId;
		readonly Type ItemType;
		readonly bool IsLink;
		readonly bool IsRemovable;

		internal StoreCollection(DataTable Table, string IdColumn, string OwnerColumn, decimal OwnerId, Type ItemType, bool IsLink, bool IsRemovable)
		{
			this.Table = Table;
			this.IdColumn = IdColumn;
			this.OwnerColumn = OwnerColumn;
			this.OwnerId = OwnerId;
			this.ItemType = ItemType;
			this.IsLink = IsLink;
			this.IsRemovable = IsRemovable;
		}
		/// <summary>
		/// Rebuilt on every call, so Count and the indexer each cost a full scan, and an index
		/// refers to a position that shifts after any Remove.
		/// </summary>
		List<DataRow> Rows
		{
			get
			{
				List<DataRow> Result = new List<DataRow>();
				foreach (DataRow Row in Table.Rows)
					if (Row.RowState != DataRowState.Deleted && (OwnerColumn == null || (decimal)Row[OwnerColumn] == OwnerId))
						Result.Add(Row);
				return Result;
			}
		}
		DataRow FindRow(T Item)
		{
			foreach (DataRow Row in Rows)
				if ((decimal)Row[IdColumn] == Item._Id)
					return Row;
			return null;
		}
		T CreateItem(DataRow Row)
		{
			// Passing true lets Activator use T's non-public parameterless constructor.
			T Item = (T)Activator.CreateInstance(ItemType, true);
			Item._Id = (decimal)Row[IdColumn];
			return Item;
		}
		void CheckChange()
		{
			AccessControlModule.CheckAvailability();
			AccessControlModule.CheckModification();
			if (!IsRemovable)
				throw new AccessControlException("Из этой коллекции не разрешается удалять объекты.");
		}
		public int Count
		{
			get { return Rows.Count; }
		}
		public T this[int Index]
		{
			get { return CreateItem(Rows[Index]); }
		}
		public bool Contains(T Item)
		{
			return FindRow(Item) != null;
		}
		public void Add(T Item)
		{
			AccessControlModule.CheckAvailability();
			AccessControlModule.CheckModification();
			StoreObject.CheckExpiration(Item);
			if (!IsLink)
				throw new AccessControlException("В эту коллекцию не разрешается добавлять объекты.");
			// OwnerColumn must be set here, since a null column name makes the indexer throw. A
			// duplicate owner and item pair, or an ID with no parent row, fails in Rows.Add and is
			// wrapped below.
			DataRow Row = Table.NewRow();
			Row[OwnerColumn] = OwnerId;
			Row[IdColumn] = Item._Id;
			try { Table.Rows.Add(Row); }
			catch (Exception error)
			{ throw new AccessControlException("Новый объект нарушает ограничения целостности данных.", error); }
		}
		public void Remove(T Item)
		{
			CheckChange();
			DataRow Row = FindRow(Item);
			if (Row == null)
				throw new AccessControlException("Объект не принадлежит коллекции.");
			// The item is disposed before its own row is deleted; the data set's relations then
			// cascade the delete to rows that link to it.
			if (!IsLink) Item.Dispose();
			Row.Delete();
		}
		public void Clear()
		{
			CheckChange();
			// Rows is a snapshot list, so deleting while looping over it is allowed. The RowState
			// check skips rows that disposing an earlier item, or a cascade, has already deleted.
			foreach (DataRow Row in Rows)
			{
				if (!IsLink) CreateItem(Row).Dispose();
				if (Row.RowState != DataRowState.Deleted) Row.Delete();
			}
		}
		/// <summary>
		/// Rows is evaluated at the first MoveNext, so rows added or deleted during enumeration are
		/// not seen.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			foreach (DataRow Row in Rows)
				yield return CreateItem(Row);
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
