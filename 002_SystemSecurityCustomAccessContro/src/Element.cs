/*
 * Root of connection-owned elements; the constructor ignores its argument, so both properties keep
 * defaults.
 */
namespace System.Security.CustomAccessControl
{
	public abstract class Element
	{
		protected Element(Connection OwnerConnection)
		{
		}

		public bool Deleted { get; }

		public Connection OwnerConnection { get; }
	}
}
