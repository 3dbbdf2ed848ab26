/*
 * Stores and queries per-account data in a local SQLite database: accounts, settings, bookmarks,
 * backup schedules, sync status, resume info and cache info. Each public method logs a marker,
 * runs its work on the thread pool through Task.Run and returns a TResponse whose Code is
 * Status.OK, except when AddBookmark or AddBackupSetting rejects an insert. Requests carry a Body
 * whose members are read by name, and optional keys are tested by casting that Body to
 * IDictionary<string, object>. Every method shares the single SQLiteConnection taken in the
 * constructor. The cache-info methods serialize among themselves on a private lock, and
 * SetResumeInfo and DeleteResumeInfo find their row through GetResumeInfo before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Core;
using Application.Infrastructure.SQLiter;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Domain.Models;
using SQLite;

namespace Common.Services
{
    /// <summary>
    /// sqlite service
    /// </summary>
    [Autofac(true)]
    public class SqliteService : ISqliteService, IService
    {
        /// <summary>
        /// Used only in the constructor to obtain the connection.
        /// </summary>
        private readonly ISQLiter _sqliter;
        /// <summary>
        /// One connection shared by every method, including Task.Run bodies that may run at the
        /// same time.
        /// </summary>
        private readonly SQLiteConnection _dbc;
        /// <summary>
        /// Taken only by SetCacheInfo, DeleteCacheInfo and GetOldCacheInfos, so it orders CacheInfo
        /// work and nothing else.
        /// </summary>
        private readonly object _cacheInfoLock = new object();

        /// <summary>
        /// init instance
        /// </summary>
        public SqliteService()
        {
            // Inside the constructor the readonly field has not been assigned yet, so this branch
            // runs on every construction.
            if (_sqliter == null)
            {
                // Resolves ISQLiter from the global ServiceProvider, so it must be registered
                // there before this service is created.
                this._sqliter = ServiceProvider.Instance.Get<ISQLiter>();
                // The connection is fetched once and kept for the lifetime of the instance.
                this._dbc = this._sqliter.DBC();
            }
        }

        /// <summary>
        /// get account list
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetAllAccounts(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Table<Account>() is a deferred query; the ToList below is what executes it.
                var accounts = _dbc.Table<Account>();

                TResponse rsp = new TResponse
                {
                    Code = Status.OK
                };
                // Fills the Accounts member of the existing response Body instead of replacing
                // Body, unlike the settings and bookmark methods.
                rsp.Body.Accounts = accounts.ToList();
                return rsp;
            });
        }

        /// <summary>
        /// set default account
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> SetDefaultAccount(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // The account to promote is identified by Name, not by Id.
                string name = request.Body.Name.ToString();
                if (name != null)
                {
                    // The target row is loaded before the other rows are cleared.
                    var def = _dbc.Table<Account>().Where(m => m.Name == name).First();
                    if (def != null)
                    {
                        // 現在デフォルト設定になっているものは解除する
                        var currents = _dbc.Table<Account>().Where(m => m.IsCurrent == 1).ToList();
                        // Clears every current row, which can include the target itself. For
                        // example, if "a" is already current, this loop writes 0 to "a" and the
                        // update below writes 1 back, so "a" ends up current.
                        currents.ForEach(m =>
                        {
                            m.IsCurrent = 0;
                            _dbc.Update(m);
                        });
                        // 指定されたアカウントをデフォルトに設定する
                        def.IsCurrent = 1;
                        // Runs after the loop, so the target's IsCurrent = 1 is the last write for
                        // that row.
                        _dbc.Update(def);
                    }
                }
                // The same OK response is returned whether or not an account was changed.
                TResponse rsp = new TResponse() { Code = Status.OK };
                return rsp;
            });
        }

        /// <summary>
        /// add new account
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> AddNewAccount(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Whichever branch runs, the named account ends up as the single current account.
                Account newAccount = request.Body.Account;
                // Used by the insert branch; the update branch sets IsCurrent on the stored row
                // itself.
                newAccount.IsCurrent = 1; // to set current account
                var accounts = _dbc.Table<Account>().Where(m => m.Name == newAccount.Name);
                // Existing name: update in place. New name: insert, so the same call serves as
                // both register and log-in.
                if (accounts.Count() > 0)
                {
                    // Only IsCurrent and, if given, Password change on the stored row; the
                    // request's other Account fields are not copied.
                    var account = accounts.First();
                    account.IsCurrent = 1;
                    // An empty or null password keeps the stored one. For example, re-adding "a"
                    // with Password "" leaves a's old password in place.
                    if (!string.IsNullOrEmpty(newAccount.Password))
                    {
                        account.Password = newAccount.Password;
                    }
                    _dbc.Update(account);
                }
                else
                {
                    // Inserted with IsCurrent already 1 from above.
                    _dbc.Insert(newAccount);
                }
                // Runs after the insert or update and clears every row whose Name differs. For
                // example, with "a" current, adding "b" inserts b as current and then sets a to 0.
                _dbc.Table<Account>().Where(m => m.Name != newAccount.Name).ToList().ForEach(m =>
                {
                    // current accountではないのを解除する
                    m.IsCurrent = 0;
                    _dbc.Update(m);
                });

                // OK is returned for both the insert path and the update path.
                TResponse rsp = new TResponse() { Code = Status.OK };
                return rsp;
            });
        }

        /// <summary>
        /// get setting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetSettings(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // AccountId 0 is the default bucket: UpdateSetting and DeleteSetting fall back to
                // 0 in the same way, so settings saved without an account are read back here.
                int accountId = 0;
                // Presence is checked through the dictionary view before reading, which makes
                // AccountId optional in the request.
                if (((IDictionary<string, object>)request.Body).ContainsKey("AccountId"))
                {
                    accountId = request.Body.AccountId;
                }
                IEnumerable<Setting> settings;
                // Key is optional too: with it, at most the matching key's rows are returned;
                // without it, every setting of the account is returned.
                if (((IDictionary<string, object>)request.Body).ContainsKey("Key"))
                {
                    string key = request.Body.Key;
                    settings = _dbc.Table<Setting>().Where(m => m.AccountId == accountId && m.Key == key);
                }
                else
                {
                    settings = _dbc.Table<Setting>().Where(m => m.AccountId == accountId);
                }

                // Body is replaced by the list, which is empty when nothing matches.
                TResponse rsp = new TResponse
                {
                    Code = Status.OK,
                    Body = settings.ToList()
                };
                return rsp;
            });
        }

        /// <summary>
        /// update setting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> UpdateSetting(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Stays 0 when neither key is present or when the named account is not found, so
                // the setting goes to the default bucket.
                int accountId = 0;
                // AccountIdもしくはAccountNameを確認
                if (((IDictionary<string, object>)request.Body).ContainsKey("AccountId"))
                {
                    // AccountId takes precedence over AccountName when both are supplied.
                    accountId = request.Body.AccountId;
                }
                else if (((IDictionary<string, object>)request.Body).ContainsKey("AccountName"))
                {
                    string accountName = request.Body.AccountName;
                    if (!string.IsNullOrEmpty(accountName))
                    {
                        // Resolves the name to an Id. For example, AccountName "a" stored with Id
                        // 3 files the setting under 3.
                        var account = _dbc.Table<Account>().FirstOrDefault(m => m.Name == accountName);
                        if(account != null)
                        {
                            accountId = account.Id;
                        }
                    }
                }
                string key = request.Body.Key;
                string value = request.Body.Value;

                // Upsert keyed on the (AccountId, Key) pair: the first match is updated, otherwise
                // a new row is inserted.
                Setting set = _dbc.Table<Setting>().FirstOrDefault(m => m.AccountId == accountId && m.Key == key);
                if (set != null)
                {
                    set.Value = value;
                    _dbc.Update(set);
                }
                else
                {
                    // The insert path stores the same AccountId, Key and Value that the lookup
                    // used.
                    set = new Setting
                    {
                        AccountId = accountId,
                        Key = key,
                        Value = value
                    };
                    _dbc.Insert(set);
                }
                // OK is returned for both the update path and the insert path.
                TResponse rsp = new TResponse() { Code = Status.OK };
                return rsp;
            });
        }

        /// <summary>
        /// delete setting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DeleteSetting(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() => 
            {
                // Same default-to-0 rule as GetSettings, so rows written without an account can
                // also be deleted.
                int accountId = 0;
                if (((IDictionary<string, object>)request.Body).ContainsKey("AccountId"))
                {
                    accountId = request.Body.AccountId;
                }
                string key = request.Body.Key;
                // Deletes every row matching account and key and returns how many were removed;
                // the count, 0 when none matched, becomes Body.
                var count = _dbc.Table<Setting>().Delete(s => s.AccountId == accountId && s.Key == key);
                TResponse rsp = new TResponse
                {
                    Code = Status.OK,
                    Body = count
                };
                return rsp;
            });
        }

        /// <summary>
        /// delete account
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DelAccount(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() => 
            {
                string name = request.Body.Name.ToString();
                if (name != null)
                {
                    // Accounts are addressed by Name; the loaded row supplies the Id used by the
                    // cleanup below.
                    Account def = _dbc.Table<Account>().Where(m => m.Name == name).First();
                    if (def != null)
                    {
                        // The account row is removed before the current flag is reassigned, so it
                        // is not among the rows reloaded below.
                        _dbc.Delete(def);
                        // Reloaded after the delete so that only surviving accounts are
                        // renumbered.
                        var list = _dbc.Table<Account>().ToList();
                        if (list.Count > 0)
                        {
                            // The first surviving row, in the order the query returns it, becomes
                            // current and all others are cleared. For example, with a, b and c,
                            // deleting b makes a current and c not current.
                            list.Select((v, i) => new { v, i }).ToList().ForEach(x =>
                            {
                                x.v.IsCurrent = 0;
                                if (x.i == 0)
                                {
                                    x.v.IsCurrent = 1;
                                }
                                _dbc.Update(x.v);
                            });
                        }
                        // アカウントに関連した設定を削除
                        _dbc.Table<Setting>().Where(m => m.AccountId == def.Id).Delete();
                        // Together with the settings delete above, this removes rows in every
                        // account-keyed table that uses def.Id, which still holds the deleted
                        // row's Id.
                        _dbc.Table<SyncStatus>().Where(m => m.AccountId == def.Id).Delete();
                        _dbc.Table<Backup>().Where(m => m.AccountId == def.Id).Delete();
                        _dbc.Table<Bookmark>().Where(m => m.AccountId == def.Id).Delete();
                        _dbc.Table<ResumeInfo>().Where(m => m.AccountId == def.Id).Delete();
                    }
                }
                // An OK response is returned once the account and its related rows are gone.
                TResponse rsp = new TResponse() { Code = Status.OK };
                return rsp;
            });
        }

        /// <summary>
        /// get bookmark list
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetBookmarks(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() => 
            {
                // The bookmark owner is given by account Name and then resolved to its Id.
                string name = request.Body.Name.ToString();
                if (name != null)
                {
                    Account def = _dbc.Table<Account>().Where(m => m.Name == name).First();
                    if (def != null)
                    {
                        // Body is that account's bookmark list, possibly empty.
                        return new TResponse
                        {
                            Code = Status.OK,
                            Body = _dbc.Table<Bookmark>().Where(m => m.AccountId == def.Id).ToList()
                        };
                    }
                }
                // Fallback response with no Body assigned.
                TResponse rsp = new TResponse()
                {
                    Code = Status.OK,
                };
                return rsp;
            });
        }

        /// <summary>
        /// add bookmark info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> AddBookmark(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Only AccountId and FilePath come from the request.
                var newBookmark = new Bookmark { AccountId = request.Body.AccountId, FilePath = request.Body.FilePath };
                /** backlog #20041		[Fixバグ] AccountIDが0の時があった
                    AccountIDが取得できなかった場合には登録処理を行わない */
                if (0 < newBookmark.AccountId && 0 < _dbc.Insert(newBookmark))
                {
                    // The && short-circuits, so AccountId 0 or below skips Insert entirely and
                    // falls through to NG. A positive Insert result, the number of rows added,
                    // returns the new bookmark as Body.
                    return new TResponse{Code = Status.OK, Body = newBookmark};
                } 
                // Reached when the account Id is not positive or the insert added no row.
                return new TResponse{Code = Status.NG}; // ブックマーク追加が失敗しています
            });
        }

        /// <summary>
        /// delete bookmark info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DelBookmark(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() => 
            {
                // The bookmark is matched by Id alone; the other fields of the passed item are
                // ignored.
                Bookmark delBookmark = request.Body.Item;
                if (delBookmark != null)
                {
                    var bookmark = _dbc.Table<Bookmark>().Where(m => m.Id == delBookmark.Id);
                    // Deleting an Id that no longer exists still returns OK.
                    if (bookmark.Count() > 0)
                    {
                        _dbc.Delete(bookmark.First());
                    }
                }
                TResponse rsp = new TResponse {Code = Status.OK};
                return rsp;
            });
        }

        /// <summary>
        /// update account
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> UpdAccount(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                string name = request.Body.Name.ToString();
                if (name != null)
                {
                    Account account = _dbc.Table<Account>().Where(m => m.Name == name).First();
                    if (account != null)
                    {
                        // NewPassword is written as given. Unlike AddNewAccount, there is no check
                        // here for an empty value.
                        account.Password = request.Body.NewPassword;
                        _dbc.Update(account);
                    }
                }
                // OK is returned whether or not an account matched the name.
                TResponse rsp = new TResponse {Code = Status.OK};
                return rsp;
            });
        }

        /// <summary>
        /// get backup settings
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetBackupSettings(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Unlike the settings methods, AccountId is read directly rather than tested for
                // presence first.
                int id = request.Body.AccountId;
                var backups = _dbc.Table<Backup>().Where(m => m.AccountId == id);
                TResponse rsp = new TResponse {Code = Status.OK};
                // BackupSetings is filled only when rows exist, so callers must handle it being
                // absent for an account with no backups.
                if (backups.Count() > 0)
                {
                    rsp.Body.BackupSetings = backups.ToList();
                }
                return rsp;
            });
        }

        /// <summary>
        /// add backup setting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> AddBackupSetting(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // This method reads lowercase "item" from the body, while DelBackupSetting reads
                // "Item".
                Backup item = request.Body.item;
                bool duplication = false;
                // Candidates are schedules of the same account at the same hour and minute; the
                // weekday overlap test below decides conflicts.
                var list = _dbc.Table<Backup>().Where(m => m.AccountId == item.AccountId)
                             .Where(m => m.ScheduleHour == item.ScheduleHour)
                             .Where(m => m.ScheduleMinute == item.ScheduleMinute);
                if (list.Count() > 0)
                {
                    var backups = list.ToList();
                    foreach (var back in backups)
                    {
                        // ScheduleWeek is combined with bitwise AND, one bit per weekday. For
                        // example, 3 (bits 0 and 1) & 2 = 2 > 0, so a conflict; 1 & 2 = 0, so
                        // none.
                        var scheduleWeek = back.ScheduleWeek & item.ScheduleWeek;
                        if (scheduleWeek > 0)
                        {
                            duplication = true;
                            break;
                        }
                    }
                }
                // A conflict returns NG without inserting anything.
                if (duplication)
                    return new TResponse {Code = Status.NG};
                // Inserted as received, with no further validation.
                _dbc.Insert(item);
                TResponse rsp = new TResponse {Code = Status.OK};
                return rsp;
            });
        }

        /// <summary>
        /// delete backup setting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DelBackupSetting(TRequest request)
        {
            LoggerHelper.Info("*");
            return Task.Run(() =>
            {
                // Matched by Id only; a missing Item or an unknown Id still returns OK.
                Backup backup = request.Body.Item;
                if (backup != null)
                {
                    var setting = _dbc.Table<Backup>().Where(m => m.Id == backup.Id);
                    if (setting.Count() > 0)
                    {
                        _dbc.Delete(setting.First());
                    }
                }
                TResponse rsp = new TResponse {Code = Status.OK};
                return rsp;
            });
        }

        /// <summary>
        /// get sync status
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetSyncStatus(TRequest request) => Task.Run(() =>
        {
            //リクエストデータからパラメータ抽出
            int accountId = request.Body.AccountId;
            // FileName, Type and AccountId together form the lookup key.
            string fileName = request.Body.FileName;
            string type = request.Body.Type;

            // ディレクトリの場合はファイル名の最後に'/'というのがあるかどうか判定
            // 存在しなかったら'/'を付け足す
            if (SyncStatusType.IsDirectory(type))
            {
                // Directory names are stored with a trailing slash, so "docs" and "docs/" both
                // look up the row "docs/". SetSyncStatus applies the same rule, which keeps reads
                // and writes aligned.
                if (!fileName.EndsWith("/"))
                {
                    fileName += "/";
                }
            }

            // データベースから同期結果データを検索
            var data = _dbc.Table<SyncStatus>().SingleOrDefault(s => s.AccountId == accountId && (fileName.CompareTo(s.FileName) == 0) && (s.Type == type));

            // レスポンスを作成して返却
            var rsp = new TResponse {Code = Status.OK, Body = data};
            // Body is the matching SyncStatus, or null when there is none.
            return rsp;
        });

        /// <summary>
        /// set sync status
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> SetSyncStatus(TRequest request) => Task.Run(() =>
        {
            //リクエストデータからパラメータ抽出
            int accountId = request.Body.AccountId;
            string fileName = request.Body.FileName;
            string type = request.Body.Type;
            // UpdatedAt is the only value that changes on an existing row.
            long updatedAt = request.Body.UpdatedAt;
            
            // ディレクトリの場合はファイル名の最後に'/'というのがあるかどうか判定
            // 存在しなかったら'/'を付け足す
            if (SyncStatusType.IsDirectory(type))
            {
                // Same slash rule as GetSyncStatus, applied before the lookup so the upsert
                // matches what GetSyncStatus reads.
                if (!fileName.EndsWith("/"))
                {
                    fileName += "/";
                }
            }

            // データベースから同期結果データを検索
            var syncData = _dbc.Table<SyncStatus>().SingleOrDefault(s => s.AccountId == accountId && (fileName.CompareTo(s.FileName) == 0) && (s.Type == type));
            // Rows affected by the insert or update, returned as Body.
            int result;
            // 情報が存在したか、結果が0件だったか
            // 存在していたらデータを編集
            // 存在していなかったら新規書き込みが必要なためインスタンスを生成して、プロパティに値を入れる
            if (syncData == null)
            {
                // The new row stores the normalized fileName, so directories are always saved with
                // a trailing slash.
                syncData = new SyncStatus
                {
                    AccountId = accountId,
                    FileName = fileName,
                    Type = type,
                    UpdatedAt = updatedAt
                };
                result = _dbc.Insert(syncData);
            }
            // 存在したのでプロパティを上書き
            else
            {
                // Only the timestamp is overwritten; AccountId, FileName and Type are already
                // equal to the lookup key.
                syncData.UpdatedAt = updatedAt;
                result = _dbc.Update(syncData);
            }

            // レスポンスを作成して返却
            var rsp = new TResponse {Code = Status.OK, Body = result};
            return rsp;
        });

        /// <summary>
        /// delete sync status
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DeleteSyncStatus(TRequest request) => Task.Run(() =>
        {
            //リクエストデータからパラメータ抽出
            int accountId = request.Body.AccountId;
            string fileName = request.Body.FileName;
            string type = request.Body.Type;

            //データベースから指定アカウントIDの同期結果を取得
            var statusDb = _dbc.Table<SyncStatus>();
            // The exact-match delete uses the name as passed, before any slash is added, and
            // returns the number of rows removed.
            int result = statusDb.Delete(s => s.AccountId == accountId && s.FileName == fileName && s.Type == type);

            // ディレクトリの場合その配下のデータを削除する
            if (SyncStatusType.IsDirectory(type))
            {
                // The slash is added before the prefix match so that a sibling such as "docs2/a"
                // is not swept up with "docs".
                if (!fileName.EndsWith("/"))
                {
                    fileName += "/";
                }

                // Also removes every row of the account under the directory, whatever its Type.
                // For example, "docs" first removes a row named "docs", then "docs/" itself and
                // "docs/a.txt"; result is the sum of both deletes.
                result += statusDb.Delete(s => s.AccountId == accountId && s.FileName.StartsWith(fileName));
            }

            // レスポンスを作成して返却
            var rsp = new TResponse {Code = Status.OK, Body = result};
            return rsp;
        });

        /// <summary>
        /// get resume info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetResumeInfo(TRequest request) => Task.Run(() =>
        {
            //リクエストデータからパラメータ抽出
            int accountId = request.Body.AccountId;
            // Rows are identified by AccountId, FilePath and Target together.
            string filePath = request.Body.FilePath;
            // CompareTo below is called on filePath and target, so both must be present in the
            // request.
            string target = request.Body.Target;

            // データベースから情報を検索
            var data = _dbc.Table<ResumeInfo>().SingleOrDefault(s => s.AccountId == accountId && (filePath.CompareTo(s.FilePath) == 0) && (target.CompareTo(s.Target) == 0));

            // レスポンスを作成して返却
            var rsp = new TResponse {Code = Status.OK, Body = data};
            // Body is the matched ResumeInfo, or null.
            return rsp;
        });

        /// <summary>
        /// set resume info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> SetResumeInfo(TRequest request) => Task.Run(async () =>
        {
            //データベースから更新対象の情報を取得
            var data = await GetResumeInfo(request);
            // Reuses the lookup with the same request, so the request needs AccountId, FilePath
            // and Target, the same fields GetResumeInfo reads.
            var resumeInfoDb = (ResumeInfo) data.Body;

            //データベースの情報を更新
            int count;
            // No row yet: every field comes from the request.
            if (resumeInfoDb == null)
            {
                resumeInfoDb = new ResumeInfo
                {
                    AccountId = request.Body.AccountId,
                    FilePath = request.Body.FilePath,
                    Size = request.Body.Size,
                    Target = request.Body.Target,
                    FileKey = request.Body.FileKey,
                    Position = request.Body.Position,
                    UpdatedAt = request.Body.UpdatedAt
                };
                count = _dbc.Insert(resumeInfoDb);
            }
            else
            {
                // Existing row: only Position is updated; Size, FileKey and UpdatedAt keep their
                // stored values.
                resumeInfoDb.Position = request.Body.Position;
                count = _dbc.Update(resumeInfoDb);
            }

            //レスポンスを作成して返却
            TResponse rsp = new TResponse {Code = Status.OK, Body = count};
            // Body is the number of rows inserted or updated.
            return rsp;
        });

        /// <summary>
        /// delete resume info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DeleteResumeInfo(TRequest request) => Task.Run(async () =>
        {
            //データベースから該当情報の取得
            var data = await GetResumeInfo(request);
            // Body from GetResumeInfo is the matched row or null.
            var resumeInfo = (ResumeInfo) data.Body;

            // Stays 0 when no row matched, so callers can tell that nothing was removed.
            int count = 0;
            //情報の削除
            if (resumeInfo != null)
            {
                // Deletes the entity loaded by GetResumeInfo, so the same three fields select the
                // row.
                count = _dbc.Delete(resumeInfo);
            }

            //レスポンスを作成して返却
            TResponse rsp = new TResponse {Code = Status.OK, Body = count};
            return rsp;
        });

        /// <summary>
        /// set cache info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> SetCacheInfo(TRequest request) => Task.Run(() =>
        {
            //リクエストデータからパラメータ抽出
            string filePath = request.Body.FilePath;

            //データベースから該当情報の取得
            int count;
            // The lookup and the following insert or update run under the lock, so two calls for
            // the same path in this instance cannot both miss the row and insert twice.
            lock (_cacheInfoLock)
            {
                // AsEnumerable brings the CacheInfo rows into memory and compares FilePath there
                // rather than in SQL.
                var item = _dbc.Table<CacheInfo>().AsEnumerable().FirstOrDefault(s => filePath.CompareTo(s.FilePath) == 0);
                //情報の更新
                if (item != null)
                {
                    // Touching an existing entry moves its timestamp to now, in ticks, which keeps
                    // it out of GetOldCacheInfos results.
                    item.UpdatedAt = DateTime.Now.Ticks;
                    count = _dbc.Update(item);
                }
                else
                {
                    // Only FilePath is assigned on a new entry.
                    item = new CacheInfo
                    {
                        FilePath = request.Body.FilePath
                    };
                    // Body is the number of rows inserted or updated.
                    count = _dbc.Insert(item);
                }
            }

            //レスポンスを作成して返却
            TResponse rsp = new TResponse {Code = Status.OK, Body = count};
            return rsp;
        });

        /// <summary>
        /// delete cache info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> DeleteCacheInfo(TRequest request) => Task.Run(() =>
        {
            // Stays 0 if Body is neither a CacheInfo nor a string.
            int count = 0;
            // Body may be either a CacheInfo entity or a plain path string; each form takes a
            // different delete path.
            if (request.Body is CacheInfo cacheInfo)
            {
                //キャッシュ情報の削除         
                lock (_cacheInfoLock)
                {
                    // Deletes the passed entity by its primary key.
                    count = _dbc.Delete(cacheInfo);
                }
            }
            else
            {
                if (request.Body is string cachePath)
                {
                    //キャッシュ情報の削除
                    lock (_cacheInfoLock)
                    {
                        // Loads the entries into memory and deletes each one whose path equals the
                        // string; count is the total removed.
                        _dbc.Table<CacheInfo>().AsEnumerable().Where(s => cachePath.CompareTo(s.FilePath) == 0).ToList().ForEach(i =>
                        {
                            count += _dbc.Delete(i);
                        });
                    }
                }
            }

            //レスポンスを作成して返却
            TResponse rsp = new TResponse {Code = Status.OK, Body = count};
            // Body is the total number of entries removed, 0 if Body had neither form.
            return rsp;
        });

        /// <summary>
        /// get old cache infos
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<TResponse> GetOldCacheInfos(TRequest request) => Task.Run(() =>
        {
            //指定日数の算出
            long updatedAt = DateTime.Now.Ticks - (request.Body.Days * TimeSpan.TicksPerDay);

            // The cutoff is now minus Days whole days. For example, Days = 7 subtracts 7 ×
            // 864,000,000,000 = 6,048,000,000,000 ticks; entries last touched before that are
            // returned.
            lock (_cacheInfoLock)
            {
                // データベースから該当情報を検索
                TableQuery<CacheInfo> tableQuery = _dbc.Table<CacheInfo>().Where(s => s.UpdatedAt < updatedAt);

                //レスポンスを作成して返却
                var rsp = new TResponse {Code = Status.OK, Body = tableQuery?.ToList()};
                // ToList runs the query while the lock is still held, and the response is returned
                // from inside the lock.
                return rsp;
            }
        });
    }
}
