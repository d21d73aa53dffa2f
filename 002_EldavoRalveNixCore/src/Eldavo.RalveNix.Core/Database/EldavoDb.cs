/*
 * Hands out lazily created, reused SQLite connections, one synchronous and one asynchronous, both
 * opened on EldavoDb.db in the app data directory. Each getter uses double-checked locking, so
 * concurrent first calls create only one connection of that kind per instance. The two connections
 * are separate objects on the same file.
 */
using SQLite;
using System.IO;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Database
{
    public class EldavoDb : IEldavoDb
    {
        private readonly string _dbPath;
        private readonly IFileSystem _fileSystem;

        private SQLiteConnection _sqliteConnection;
        private SQLiteAsyncConnection _sqliteAsyncConnection;

        /// <summary>
        /// The lock is static, so it is shared across all instances even though the connections
        /// belong to each instance.
        /// </summary>
        private static readonly object _padlock = new object();

        public EldavoDb(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            // The path is fixed at construction, so the data directory is read only once.
            _dbPath = Path.Combine(_fileSystem.AppDataDirectory, "EldavoDb.db");
        }

        public SQLiteConnection ObterConnection()
        {
            if (_sqliteConnection == null)
            {
                lock (_padlock)
                {
                    if(_sqliteConnection == null)
                    {
                        // The second argument tells sqlite-net to store DateTime values as ticks,
                        // and the async connection below uses the same setting.
                        _sqliteConnection = new SQLiteConnection(_dbPath, true);
                    }
                }
            }

            return _sqliteConnection;
        }

        public SQLiteAsyncConnection ObterAsyncConnection()
        {
            if (_sqliteAsyncConnection == null)
            {
                lock (_padlock)
                {
                    if (_sqliteAsyncConnection == null)
                    {
                        _sqliteAsyncConnection = new SQLiteAsyncConnection(_dbPath, true);
                    }
                }
            }

            return _sqliteAsyncConnection;
        }
    }
}
