/*
 * Base class for access-control objects that live as rows in an in-memory DataTable, keyed by a
 * decimal id. Before each IEntity operation, the object checks that the module is available and
 * its row still exists, then runs a module permission check. Changes are persisted by calling
 * AccessControlModule.Update. Integrity violations while adding rows or setting columns are
 * rethrown as AccessControlException.
 */
namespace Lorlatec.Security.AccessControl
{
    using System;
    using System.Data;

    public abstract class StoreObject : IEntity
    {
        internal decimal _Id;

        internal abstract DataTable Table { get; }

        internal abstract void Dispose();

        /// <summary>
        /// Only an administrative account may create new stored objects.
        /// </summary>
        protected void CheckCreation()
        {
            if (! AccessControlModule.UserAccount.IsAdministrative)
                throw new AccessControlException("Нет полномочий создавать новый хранимый объект.");
        }

        protected void CheckExpiration()
        { if (this.IsExpired) throw new AccessControlException("Хранимый объект больше не действителен."); }

        protected internal static void CheckExpiration(StoreObject Object)
        { if (Object.IsExpired) throw new AccessControlException("Данный хранимый объект больше не действителен."); }

        protected void CreateObject(DataRow Row)
        {
            try { this.Table.Rows.Add(Row); }
            catch (Exception error)
            { throw new AccessControlException("Новый объект нарушает ограничения целостности данных.", error); }
        }

        protected void SetProperty(DataRow Row, string Column, object Value)
        {
            try { Row[Column] = Value; }
            catch (Exception error)
            { throw new AccessControlException("Новое значение свойства объекта нарушает ограничения целостности данных.", error); }
        }

        public bool IsExpired
        {
            get
            {
                // Any failure of the availability check makes the object count as expired, not
                // just missing rows.
                try { AccessControlModule.CheckAvailability(); }
                catch { return true; }

                DataRow row = Table.Rows.Find(this._Id);
                // An object is expired when no row has its id or its row is marked Deleted but not
                // yet accepted.
                return row == null || row.RowState == DataRowState.Deleted;
            }
        }

        decimal IEntity.EntityId
        {
            get
            {
                this.CheckExpiration();
                AccessControlModule.CheckReading();
                return this._Id;
            }
        }

        void IEntity.AddToDataSource()
        {
            this.CheckExpiration();
            AccessControlModule.CheckOperation();
            AccessControlModule.Update();
        }

        void IEntity.DeleteFromDataSource()
        {
            this.CheckExpiration();
            AccessControlModule.CheckOperation();
            // Dispose runs while the row is still present; the row is then marked deleted and
            // Update writes the deletion out.
            this.Dispose();
            this.Table.Rows.Find(this._Id).Delete();
            AccessControlModule.Update();
        }

        void IEntity.UpdateInDataSource()
        {
            this.CheckExpiration();
            AccessControlModule.CheckOperation();
            AccessControlModule.Update();
        }

        IEntity IEntity.GetById(decimal Id)
        {
            this.CheckExpiration();
            AccessControlModule.CheckOperation();
            // The true argument allows a non-public parameterless constructor; the new instance
            // gets the same runtime type and fails immediately if no live row has the id.
            StoreObject result = Activator.CreateInstance(GetType(), true) as StoreObject;
            result._Id = Id;

            StoreObject.CheckExpiration(result);

            return result;
        }
    }
}
