/*
 * Supplies both async and synchronous sqlite-net connections to the database.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Database
{
    public interface IEldavoDb
    {
        SQLiteAsyncConnection ObterAsyncConnection();
        SQLiteConnection ObterConnection();
    }
}
