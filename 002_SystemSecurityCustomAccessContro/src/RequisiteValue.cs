namespace System.Security.CustomAccessControl
{
	public sealed class RequisiteValue : Element
	{
		/// <summary>
		/// OwnerAccount must be non-null: its connection becomes this value's connection.
		/// </summary>
		public RequisiteValue(Requisite Requisite, string Data, Account OwnerAccount) :
			base(OwnerAccount.OwnerConnection)
		{
		}

		public Requisite Requisite { get; }

		/// <summary>
		/// Data holds the account's value for the given requisite.
		/// </summary>
		public string Data { get; }

		public Account OwnerAccount { get; }
	}
}
