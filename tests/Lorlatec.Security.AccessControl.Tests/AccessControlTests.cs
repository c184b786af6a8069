/*
 * Exercises a module whose state is static. Initialize loads from the database, and LoginUser sets
 * the acting account, whose rights decide what is refused. New or changed objects are held as
 * pending changes until Update saves them or Discard drops them, and Free expires every object.
 * Tests that check persistence follow the order change, Update, then Reload, and compare what
 * comes back by caption or login. Every refusal is expected as an AccessControlException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlatec.Security.AccessControl;
using Lorlatec.Security.AccessControl.Properties;
using Npgsql;
using Xunit;

namespace Lorlatec.Security.AccessControl.Tests
{
	// Runs against the database accesscontrol_test that the test command makes anew from schema.sql;
	// every test names its objects uniquely, so they do not depend on one another.
	public class AccessControlTests : IDisposable
	{
		/// <summary>
		/// Besides configuring the module, the same string opens a direct connection that writes a
		/// clashing row behind the module's back.
		/// </summary>
		const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=accesscontrol_test;Username=postgres;Password=postgres";
		/// <summary>
		/// Seeded from the clock's ticks and shared by names and worker ids, so no name or id
		/// repeats within a run.
		/// </summary>
		static decimal Counter = DateTime.Now.Ticks;

		public AccessControlTests()
		{
			// This is set again for each test, which matters because one test points the static
			// setting at a missing database.
			Settings.ConnectionString = ConnectionString;
			AccessControlModule.Initialize();
			AccessControlModule.LoginUser("admin", "admin");
		}
		public void Dispose()
		{
			// Some tests free the module themselves, so it is freed here only if still
			// initialized.
			if (AccessControlModule.IsInitialized) AccessControlModule.Free();
		}
		/// <summary>
		/// Only the last eight digits are kept: Counter 638400000012345678 gives "user12345678",
		/// which stays well below the 51 characters refused for a login.
		/// </summary>
		static string Name(string Prefix) { return Prefix + (++Counter % 100000000); }
		/// <summary>
		/// Every account made here has the password "secret", which later tests use to log in as
		/// it.
		/// </summary>
		static Account NewAccount(bool IsAdministrative = false) { return new Account(Name("user"), "secret", IsAdministrative, ++Counter); }
		/// <summary>
		/// Calling Initialize again reloads the saved state, after which admin must log in again.
		/// </summary>
		static void Reload()
		{
			AccessControlModule.Initialize();
			AccessControlModule.LoginUser("admin", "admin");
		}
		static void Refused(Action Action) { Assert.Throws<AccessControlException>(Action); }

		[Fact]
		public void InitializeLoadsWhatUpdateSavedAndFreeReleasesIt()
		{
			Group Group = new Group(Name("group"), "saved");
			// Without Update the new group would not survive the reload.
			AccessControlModule.Update();

			Reload();

			Assert.True(AccessControlModule.IsInitialized);
			Assert.Equal("saved", AccessControlModule.Groups.Single(g => g.Caption == Group.Caption).Description);
			AccessControlModule.Free();
			Assert.False(AccessControlModule.IsInitialized);
			// After Free, even a valid login is refused.
			Refused(() => AccessControlModule.LoginUser("admin", "admin"));
		}

		[Fact]
		public void LoginUserRefusesAWrongLoginOrPassword()
		{
			Refused(() => AccessControlModule.LoginUser("admin", "wrong"));
			Refused(() => AccessControlModule.LoginUser("nobody", "admin"));

			AccessControlModule.LoginUser("admin", "admin");
			Assert.Equal("admin", AccessControlModule.UserAccount.Login);
			AccessControlModule.LogoutUser();
			Assert.Null(AccessControlModule.UserAccount);
		}

		[Fact]
		public void CreatingRefusesBadValuesAndNonAdministrators()
		{
			Account Account = NewAccount();
			// These are refused: an empty login, one of 51 characters, the existing "admin" login
			// and a worker id already in use.
			Refused(() => new Account("", "x", false, ++Counter));
			Refused(() => new Account(new string('a', 51), "x", false, ++Counter));
			Refused(() => new Account("admin", "x", false, ++Counter));
			Refused(() => new Account(Name("user"), "x", false, Account.WorkerId));
			// A password of 51 characters, a repeated permission caption, an empty group caption
			// and a requisite description of 201 characters are refused too.
			Refused(() => new Account(Name("user"), new string('p', 51), false, ++Counter));
			Permission Permission = new Permission(Name("permission"), null);
			Refused(() => new Permission(Permission.Caption, null));
			Refused(() => new Group("", null));
			Refused(() => new Requisite(Name("requisite"), new string('d', 201)));

			// The account is saved before logging in as it; as a non-administrator it may not
			// create a group.
			AccessControlModule.Update();
			AccessControlModule.LoginUser(Account.Login, "secret");
			Refused(() => new Group(Name("group"), null));
		}

		[Fact]
		public void PropertiesAreReadAndChanged()
		{
			Account Account = NewAccount();
			Account.Login = Name("renamed");
			Account.Password = "other";
			Account.IsAdministrative = true;
			Account.Tag = new List<string> { "a", "b" };
			Requisite Requisite = new Requisite(Name("requisite"), null);
			Requisite.Caption = Name("caption");
			Requisite.Description = "described";

			Assert.Equal("other", Account.Password);
			Assert.True(Account.IsAdministrative);
			Assert.Equal(new List<string> { "a", "b" }, Account.Tag);
			Assert.Equal("described", Requisite.Description);
			// Renaming to a login that already exists is refused, and so is the administrator
			// removing his own administrative right.
			Refused(() => Account.Login = "admin");
			Refused(() => AccessControlModule.UserAccount.IsAdministrative = false);
		}

		[Fact]
		public void ANonAdministratorReadsOnlyHisOwnAccount()
		{
			Account Other = NewAccount();
			Account Own = NewAccount();
			AccessControlModule.Update();

			AccessControlModule.LoginUser(Own.Login, "secret");

			Assert.Equal(Own.WorkerId, AccessControlModule.UserAccount.WorkerId);
			Assert.False(Own.IsAdministrative);
			// A non-administrator may not read another account's properties or the account list,
			// nor rename his own account.
			Refused(() => Other.Login.ToString());
			Refused(() => Other.IsAdministrative.ToString());
			Refused(() => AccessControlModule.Accounts.ToString());
			Refused(() => Own.Login = Name("user"));
		}

		[Fact]
		public void MembershipIsAddedAndRemovedFromEitherSide()
		{
			Account Account = NewAccount();
			Group Group = new Group(Name("group"), null);

			Group.Members.Add(Account);

			Assert.Contains(Group, Account.Groups);
			// The membership already shows from the account's side, so adding it there again is
			// refused.
			Refused(() => Account.Groups.Add(Group));
			Account.Groups.Remove(Group);
			Assert.Empty(Group.Members);
			// The membership has been removed, so removing it again from the group's side is
			// refused.
			Refused(() => Group.Members.Remove(Account));
		}

		[Fact]
		public void APermissionIsGrantedWhenSomeGroupGrantsItAndNoneDenies()
		{
			Account Account = NewAccount();
			Permission Permission = new Permission(Name("permission"), null);
			Group Granting = new Group(Name("group"), null);
			Group Denying = new Group(Name("group"), null);
			new PermissionAssignment(Permission, true, Granting);
			PermissionAssignment Denial = new PermissionAssignment(Permission, false, Denying);
			// With no group the permission is not granted. One granting group grants it, and
			// adding a denying group revokes it: a denial wins over any grant. Removing that
			// denial grants it again.
			Assert.False(Account.PermissionGranted(Permission.Caption));

			Account.Groups.Add(Granting);
			Assert.True(Account.PermissionGranted(Permission.Caption));
			Account.Groups.Add(Denying);
			Assert.False(Account.PermissionGranted(Permission.Caption));

			Assert.False(Denial.IsGranted);
			Assert.Equal(Denying, Denial.OwnerGroup);
			Assert.Equal(Permission, Denial.Permission);
			Denying.PermissionAssignments.Remove(Denial);
			Assert.True(Account.PermissionGranted(Permission.Caption));
		}

		[Fact]
		public void ARequisiteAssignmentHoldsTheAccountsValue()
		{
			Account Account = NewAccount();
			Requisite Requisite = new Requisite(Name("requisite"), null);

			new RequisiteAssignment(Requisite, "+7 495 000", Account);
			AccessControlModule.Update();
			Reload();

			// The account is found again by login after the reload, and its value is read back
			// from the database.
			RequisiteAssignment Value = AccessControlModule.Accounts.Single(a => a.Login == Account.Login).RequisiteAssignments.Single();
			Assert.Equal("+7 495 000", Value.Data);
			Assert.Equal(Requisite, Value.Requisite);
			Assert.Equal(Account, Value.OwnerAccount);
		}

		[Fact]
		public void ListsHoldEveryObject()
		{
			Account Account = NewAccount();
			Group Group = new Group(Name("group"), null);
			Permission Permission = new Permission(Name("permission"), null);
			Requisite Requisite = new Requisite(Name("requisite"), null);

			Assert.Contains(Account, AccessControlModule.Accounts);
			Assert.Contains(AccessControlModule.UserAccount, AccessControlModule.Accounts);
			Assert.Contains(Group, AccessControlModule.Groups);
			Assert.Contains(Permission, AccessControlModule.Permissions);
			// Requisites keep the order of creation, so the newest one comes last.
			Assert.Equal(Requisite, AccessControlModule.Requisites[AccessControlModule.Requisites.Count - 1]);
		}

		[Fact]
		public void DeletingAnObjectTakesItsLinksAlong()
		{
			Account Account = NewAccount();
			Group Group = new Group(Name("group"), null);
			Group Other = new Group(Name("group"), null);
			Permission Permission = new Permission(Name("permission"), null);
			Group.Members.Add(Account);
			Other.Members.Add(Account);
			new PermissionAssignment(Permission, true, Group);
			new RequisiteAssignment(new Requisite(Name("requisite"), null), "value", Account);
			AccessControlModule.Update();
			string Deleted = Group.Caption;

			AccessControlModule.Groups.Remove(Group);
			AccessControlModule.Permissions.Remove(Permission);
			// Removing the group from the module's list also removes it from the account's groups.
			Assert.Equal(new[] { Other }, Account.Groups);
			((IEntity)Account).DeleteFromDataSource();
			Reload();

			// Deleting the account took its membership in the other group with it, and the removed
			// group is gone after the reload.
			Assert.Empty(AccessControlModule.Groups.Single(g => g.Caption == Other.Caption).Members);
			Assert.DoesNotContain(AccessControlModule.Groups, g => g.Caption == Deleted);
			// The logged-in account can be deleted neither through IEntity nor from the list.
			Refused(() => ((IEntity)AccessControlModule.UserAccount).DeleteFromDataSource());
			Refused(() => AccessControlModule.Accounts.Remove(AccessControlModule.UserAccount));
		}

		[Fact]
		public void DiscardDropsChangesAndAFailedUpdateReloads()
		{
			Group Dropped = new Group(Name("group"), null);
			Assert.True(AccessControlModule.HasChanges);
			AccessControlModule.Discard();
			Assert.False(AccessControlModule.HasChanges);
			// Discard expires an object that was created but never saved.
			Assert.True(Dropped.IsExpired);

			// A row stored meanwhile under the key of a new group makes the save fail.
			string Clash()
			{
				// The row takes the id the module already gave the new group, so the module's own
				// insert later hits a unique violation.
				Group Clashing = new Group(Name("group"), null);
				string Stored = Name("stored");
				using (NpgsqlConnection Connection = new NpgsqlConnection(ConnectionString))
				{
					Connection.Open();
					NpgsqlCommand Command = new NpgsqlCommand("insert into \"TGroup\" (\"GroupID\", \"Caption\") values (@id, @caption)", Connection);
					Command.Parameters.AddWithValue("id", ((IEntity)Clashing).EntityId);
					Command.Parameters.AddWithValue("caption", Stored);
					Command.ExecuteNonQuery();
				}
				return Stored;
			}
			string Stored = Clash();

			Refused(() => AccessControlModule.Update());

			// The failed Update reloads: admin is still logged in, the row stored directly is
			// visible and nothing is pending.
			Assert.Equal("admin", AccessControlModule.UserAccount.Login);
			Assert.Equal(Stored, AccessControlModule.Groups.Single(g => g.Caption == Stored).Caption);
			Assert.False(AccessControlModule.HasChanges);

			// When the reload fails too, the save's own error is still the one reported.
			Clash();
			// Pointing at a missing database makes the reload after the failed save fail as well.
			Settings.ConnectionString = ConnectionString.Replace("accesscontrol_test", "accesscontrol_missing");
			Exception Error = Assert.Throws<AccessControlException>(() => AccessControlModule.Update()).InnerException;
			// The error reported is the save's unique violation, not the reload's connection
			// error.
			Assert.Equal(PostgresErrorCodes.UniqueViolation, Assert.IsType<PostgresException>(Error).SqlState);
		}

		[Fact]
		public void IEntityAddsUpdatesDeletesAndFindsById()
		{
			Group Group = new Group(Name("group"), null);
			IEntity Entity = Group;

			// IEntity writes straight to the data source without waiting for Update.
			Entity.AddToDataSource();
			Group.Description = "updated";
			Entity.UpdateInDataSource();
			Reload();

			Group Loaded = (Group)Entity.GetById(Entity.EntityId);
			Assert.Equal("updated", Loaded.Description);
			string Deleted = Loaded.Caption;
			((IEntity)Loaded).DeleteFromDataSource();
			Reload();
			// No object has the id -1, and asking for it is refused.
			Refused(() => ((IEntity)AccessControlModule.UserAccount).GetById(-1));
			// Deleting through IEntity expires the object.
			Assert.True(Loaded.IsExpired);
			Assert.DoesNotContain(AccessControlModule.Groups, g => g.Caption == Deleted);
		}

		[Fact]
		public void AnExpiredObjectRefusesUse()
		{
			Group Group = new Group(Name("group"), null);
			Account Account = NewAccount();
			AccessControlModule.Groups.Remove(Group);

			// Removing a group from the module's list expires it, after which reading it, joining
			// it or assigning to it is refused.
			Assert.True(Group.IsExpired);
			Refused(() => Group.Caption.ToString());
			Refused(() => Account.Groups.Add(Group));
			Refused(() => new PermissionAssignment(new Permission(Name("permission"), null), true, Group));

			AccessControlModule.Free();
			// Free expires every object still held.
			Assert.True(Account.IsExpired);
		}
	}
}
