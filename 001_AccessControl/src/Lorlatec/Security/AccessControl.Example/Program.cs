using System;
using Lorlatec.Security.AccessControl;

namespace Lorlatec.Security.AccessControl.Example
{
	// The library's start: logs in as the administrator, creates a permission, a group and an
	// account, links them, grants the permission to the group, saves, and prints whether the
	// account has it. The connection string may be given as the first argument.
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length > 0) Properties.Settings.ConnectionString = args[0];
			AccessControlModule.Initialize();
			AccessControlModule.LoginUser("admin", "admin");
			string Suffix = DateTime.Now.Ticks.ToString();
			Permission Permission = new Permission("Abrir puerta " + Suffix, "Пример права");
			Group Group = new Group("Porteros " + Suffix, "Пример группы");
			Account Account = new Account("portero" + Suffix, "secreto", false, DateTime.Now.Ticks);
			Group.Members.Add(Account);
			new PermissionAssignment(Permission, true, Group);
			AccessControlModule.Update();
			Console.WriteLine(Account.Login + " " + Permission.Caption + ": " + Account.PermissionGranted(Permission.Caption));
			AccessControlModule.Free();
		}
	}
}
