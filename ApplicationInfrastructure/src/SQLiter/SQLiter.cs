/*
 * Opens the database file once, at construction, with read-write, create and full-mutex flags,
 * creates the table of each model, and returns that same connection from every DBC call.
 */
using Domain.Models;
using SQLite;

namespace Application.Infrastructure.SQLiter
{
    /// <summary>
    /// Opens the one database connection of the process and creates the tables it keeps.
    /// </summary>
    public class SQLiter : ISQLiter
    {
        private readonly SQLiteConnection _connection;

        public SQLiter(string databasePath)
        {
            // FullMutex serializes calls on the connection, so the one shared connection can be
            // used from several threads; CreateTable leaves an existing table and its rows in
            // place.
            _connection = new SQLiteConnection(databasePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
            _connection.CreateTable<Account>();
            _connection.CreateTable<Setting>();
            _connection.CreateTable<Bookmark>();
            _connection.CreateTable<Backup>();
            _connection.CreateTable<SyncStatus>();
            _connection.CreateTable<ResumeInfo>();
            _connection.CreateTable<CacheInfo>();
        }

        public SQLiteConnection DBC() => _connection;
    }
}
