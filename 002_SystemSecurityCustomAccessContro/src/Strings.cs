/*
 * Looks up message text in the assembly's embedded resources by enum name and formats it with the
 * given arguments.
 */
namespace System.Security.CustomAccessControl
{
	using System.Reflection;
	using System.Resources;

	internal static class Strings
	{
		private static ResourceManager Resources =
			new ResourceManager("CustomAccessControl.Properties.Resources", Assembly.GetExecutingAssembly());

		public static string Get(StringId Id, params object[] Params)
		{
		// The member name is the key: StringId.ReadAccessDenied looks up "ReadAccessDenied", so
		// renaming a member changes which resource is read.
		return string.Format(Resources.GetString(Id.ToString()), Params);
		}
	}

	internal enum StringId
	{
		ReadAccessDenied,
		WriteAccessDenied
	}
}
