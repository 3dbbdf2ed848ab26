/*
 * Tests the account, setting, bookmark and backup-schedule commands against the local SQLite
 * store, with no sign-in to the server. Requests carry their arguments in a dynamic Body filled by
 * a lambda. Each test picks random names or ids, so repeated runs on the same database do not meet
 * rows left by earlier runs. The account test also checks that deleting an account removes its
 * rows in five tables and leaves exactly one current account. The settings test restarts through
 * Boot.Restart to see the stored values loaded at start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Infrastructure.SQLiter;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Domain.Models;
using Xunit;

namespace Tests.Common
{
    public class LocalStoreTests
    {
        /// <summary>
        /// Body is dynamic, so its members are set by name and only checked at run time.
        /// </summary>
        private static TRequest Body(Action<dynamic> fill)
        {
            var request = new TRequest();
            fill(request.Body);
            return request;
        }

        /// <summary>
        /// Returns the Accounts member of the response body.
        /// </summary>
        private static async Task<List<Account>> Accounts()
            => (await ServiceProvider.Instance.Get<IGetAccountsCommand>().Execute(new TRequest())).Body.Accounts;

        [Fact]
        public async Task AccountsAreAddedSwitchedChangedAndDeletedWithTheirRecords()
        {
            // The value is thrown away; only the read of Boot.DataPath is needed, as at the start
            // of each test in this class.
            _ = Boot.DataPath;
            // Six hex characters of a new GUID keep the account names apart across runs.
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
            string a = "a-" + suffix, b = "b-" + suffix;
            var add = ServiceProvider.Instance.Get<IAddAccountCommand>();
            await add.Execute(Body(x => x.Account = new Account { Name = a, Password = "pa" }));
            await add.Execute(Body(x => x.Account = new Account { Name = b, Password = "pb" }));
            // The account added last becomes the current one.
            Assert.Equal(b, (await Accounts()).Single(x => x.IsCurrent == 1).Name);
            // Adding an existing name with an empty password makes that account current again and
            // keeps its stored password pa.
            await add.Execute(Body(x => x.Account = new Account { Name = a, Password = "" }));
            var accountA = (await Accounts()).Single(x => x.Name == a);
            Assert.Equal(1, accountA.IsCurrent);
            Assert.Equal("pa", accountA.Password);

            // Switching by name makes b current again, and the password change is then made on a
            // while it is not current.
            await ServiceProvider.Instance.Get<ISwtAccountCommand>().Execute(Body(x => x.Name = b));
            Assert.Equal(b, (await Accounts()).Single(x => x.IsCurrent == 1).Name);
            await ServiceProvider.Instance.Get<IUpdAccountCommand>().Execute(Body(x => { x.Name = a; x.NewPassword = "pa2"; }));
            Assert.Equal("pa2", (await Accounts()).Single(x => x.Name == a).Password);

            var db = ServiceProvider.Instance.Get<ISQLiter>().DBC();
            // The setting is addressed by account name, but the check after the delete counts rows
            // by the account's Id.
            await ServiceProvider.Instance.Get<ISetSettingCommand>().Execute(Body(x => { x.AccountName = a; x.Key = "K"; x.Value = "V"; }));
            await ServiceProvider.Instance.Get<IAddBookmarkCommand>().Execute(Body(x => { x.AccountId = accountA.Id; x.FilePath = "/Documents"; }));
            db.Insert(new SyncStatus { AccountId = accountA.Id, FileName = "/Sync/x", Type = "F" });
            db.Insert(new Backup { AccountId = accountA.Id });
            db.Insert(new ResumeInfo { AccountId = accountA.Id, FilePath = "/x", Target = "/tmp/x" });

            // a is deleted while b is current. Afterwards exactly one account is current, and it
            // is the first in the list.
            await ServiceProvider.Instance.Get<IDelAccountCommand>().Execute(Body(x => x.Name = a));
            var left = await Accounts();
            Assert.DoesNotContain(left, x => x.Name == a);
            Assert.Equal(1, left[0].IsCurrent);
            Assert.Single(left, x => x.IsCurrent == 1);
            // Rows for the deleted id are summed over five tables, and the total must be zero.
            Assert.Equal(0, db.Table<Setting>().Count(x => x.AccountId == accountA.Id) + db.Table<Bookmark>().Count(x => x.AccountId == accountA.Id)
                + db.Table<SyncStatus>().Count(x => x.AccountId == accountA.Id) + db.Table<Backup>().Count(x => x.AccountId == accountA.Id)
                + db.Table<ResumeInfo>().Count(x => x.AccountId == accountA.Id));
        }

        [Fact]
        public async Task SettingsAreStoredByAccountIdOrNameAndLoadedAtStart()
        {
            _ = Boot.DataPath;
            var name = "s-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            await ServiceProvider.Instance.Get<IAddAccountCommand>().Execute(Body(x => x.Account = new Account { Name = name, Password = "p" }));
            var id = (await Accounts()).Single(x => x.Name == name).Id;
            var set = ServiceProvider.Instance.Get<ISetSettingCommand>();
            // The same key is set first by name with value 1 and then by id with value 2. The
            // second write replaces the first, so Single below finds one row, with value 2.
            await set.Execute(Body(x => { x.AccountName = name; x.Key = "ACCOUNT_KEY"; x.Value = "1"; }));
            await set.Execute(Body(x => { x.AccountId = id; x.Key = "ACCOUNT_KEY"; x.Value = "2"; }));
            // A null AccountName stores a setting that belongs to no account; it does not show
            // among the account's settings.
            await set.Execute(Body(x => { x.AccountName = null; x.Key = "GLOBAL_KEY"; x.Value = "g"; }));
            var sqlite = ServiceProvider.Instance.Get<ISqliteService>();
            List<Setting> settings = (await sqlite.GetSettings(Body(x => x.AccountId = id))).Body;
            Assert.Equal("2", Assert.Single(settings).Value);

            // Restart returns a type whose static Cst and Config properties are read by
            // reflection. The account value, the global value, and this account as the current one
            // must all be loaded.
            var restarted = Boot.Restart();
            var cst = (IDictionary<string, string>)restarted.GetProperty("Cst").GetValue(null);
            Assert.Equal("2", cst["ACCOUNT_KEY"]);
            Assert.Equal("g", cst["GLOBAL_KEY"]);
            dynamic config = restarted.GetProperty("Config").GetValue(null);
            Assert.Equal(name, (string)config.CurrentAccount);

            // The delete answers with the number of rows removed, which is 1 here.
            Assert.Equal(1, (int)(await sqlite.DeleteSetting(Body(x => { x.AccountId = id; x.Key = "ACCOUNT_KEY"; }))).Body);
            Assert.Empty((List<Setting>)(await sqlite.GetSettings(Body(x => x.AccountId = id))).Body);
        }

        [Fact]
        public async Task BookmarksNeedAnAccount()
        {
            _ = Boot.DataPath;
            var name = "m-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            await ServiceProvider.Instance.Get<IAddAccountCommand>().Execute(Body(x => x.Account = new Account { Name = name, Password = "p" }));
            var id = (await Accounts()).Single(x => x.Name == name).Id;
            var add = ServiceProvider.Instance.Get<IAddBookmarkCommand>();
            // AccountId 0 is refused with NG, and nothing is stored.
            Assert.Equal(Status.NG, (await add.Execute(Body(x => { x.AccountId = 0; x.FilePath = "/Music"; }))).Code);
            Bookmark added = (await add.Execute(Body(x => { x.AccountId = id; x.FilePath = "/Music"; }))).Body;
            List<Bookmark> list = (await ServiceProvider.Instance.Get<IGetBookmarkListCommand>().Execute(Body(x => x.Name = name))).Body;
            Assert.Equal("/Music", Assert.Single(list).FilePath);
            await ServiceProvider.Instance.Get<IDelBookmarkCommand>().Execute(Body(x => x.Item = added));
            Assert.Empty((List<Bookmark>)(await ServiceProvider.Instance.Get<IGetBookmarkListCommand>().Execute(Body(x => x.Name = name))).Body);
        }

        [Fact]
        public async Task BackupSchedulesOfOneAccountMayNotClash()
        {
            _ = Boot.DataPath;
            // A random id from 100,000 to 199,999 keeps schedules left by earlier runs out of the
            // count below.
            var id = new Random().Next(100000, 200000);
            var add = ServiceProvider.Instance.Get<IAddBackupSettingCommand>();
            // All schedules are at minute 30; ScheduleWeek is a bit mask.
            Backup Schedule(int week, int hour) => new Backup { AccountId = id, ScheduleWeek = week, ScheduleHour = hour, ScheduleMinute = 30 };
            Assert.Equal(Status.OK, (await add.Execute(Body(x => x.item = Schedule(0b0000011, 9)))).Code);
            // 0b0000110 shares bit 1 with the stored 0b0000011 at the same hour 9, so it clashes
            // and is refused.
            Assert.Equal(Status.NG, (await add.Execute(Body(x => x.item = Schedule(0b0000110, 9)))).Code);
            // 0b0001100 AND 0b0000011 is 0, so there is no shared bit and it is accepted.
            Assert.Equal(Status.OK, (await add.Execute(Body(x => x.item = Schedule(0b0001100, 9)))).Code);
            // The mask is the same as the first schedule, but the hour is 10, so it does not
            // clash.
            Assert.Equal(Status.OK, (await add.Execute(Body(x => x.item = Schedule(0b0000011, 10)))).Code);
            List<Backup> list = (await ServiceProvider.Instance.Get<IGetBackupSettingsCommand>().Execute(Body(x => x.AccountId = id))).Body.BackupSetings;
            Assert.Equal(3, list.Count);
            // Deleting one of the three stored schedules leaves two.
            await ServiceProvider.Instance.Get<IDelBackupSettingCommand>().Execute(Body(x => x.Item = list[0]));
            list = (await ServiceProvider.Instance.Get<IGetBackupSettingsCommand>().Execute(Body(x => x.AccountId = id))).Body.BackupSetings;
            Assert.Equal(2, list.Count);
        }
    }
}
