/*
 * A captioned permission owned by a connection, adding nothing beyond CaptionElement.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class Permission : CaptionElement
	{
		public Permission(string Caption, string Description, Connection OwnerConnection) :
			base(Caption, Description, OwnerConnection)
		{
		}
	}
}
