/*
 * Base for entities with a caption and a description, kept in columns of those names in the row
 * that Table.Rows.Find(_Id) returns. Reading and writing both require an administrative account.
 * CheckCaption is virtual, so subclasses add a uniqueness rule on top of the length limits.
 */
namespace Lorlatec.Security.AccessControl
{
	public abstract class DescribedObject : StoreObject
	{		
		public string Caption
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return Table.Rows.Find(_Id)["Caption"] as string;
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				CheckCaption(value);
				SetProperty(Table.Rows.Find(_Id), "Caption", value == "" ? null : value);				
			}
		}
		public string Description
		{
			get
			{
				CheckExpiration();
				AccessControlModule.CheckReading();
				return Table.Rows.Find(_Id)["Description"] as string;
			}
			set
			{
				CheckExpiration();
				AccessControlModule.CheckModification();
				CheckDescription(value);
				SetProperty(Table.Rows.Find(_Id), "Description", value);				
			}
		}
		/// <summary>
		/// Captions must be 1 to 50 characters long; descriptions may be null or at most 200
		/// characters.
		/// </summary>
		protected virtual void CheckCaption(string Caption)
		{
			if (Caption == null || Caption == "")
				throw new AccessControlException("Имя не может быть пустым.");
			if (Caption.Length > 50)
				throw new AccessControlException("Имя не может быть длиннее 50 символов.");
		}
		protected static void CheckDescription(string Description)
		{
			if (Description != null && Description.Length > 200)
				throw new AccessControlException("Описание не может быть длиннее 200 символов.");
		}				
		public override string ToString()
		{
			return Caption;
		}	
		protected DescribedObject()
		{
			
		}
	}
}
