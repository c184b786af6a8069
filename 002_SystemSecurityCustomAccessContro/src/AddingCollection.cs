/*
 * A collection of Element types that also offers Add, whose body is empty.
 */
namespace System.Security.CustomAccessControl
{
	public sealed class AddingCollection<T> : Collection<T>
		where T : Element
	{
		internal AddingCollection()
		{
		}

		public void Add(T Item)
		{
		}
	}
}
