/*
 * A captioned requisite owned by a connection, adding nothing beyond CaptionElement.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class Requisite : CaptionElement
	{
		public Requisite(string Caption, string Description, Connection OwnerConnection) :
			base(Caption, Description, OwnerConnection)
		{
		}
	}
}
