/*
 * Base for elements with a caption and description. The constructor passes on only the connection,
 * and both properties return null and ignore assigned values.
 */
namespace System.Security.CustomAccessControl
{
	public abstract class CaptionElement : Element
	{
		protected CaptionElement(string Caption, string Description, Connection OwnerConnection) :
			base(OwnerConnection)
		{
		}

		public string Caption
		{
			get { return null; }
			set { }
		}

		public string Description
		{
			get { return null; }
			set { }
		}
	}
}
