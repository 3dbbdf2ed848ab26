/*
 * Hands out the SQLite connection through its one method, DBC.
 */
using SQLite;

namespace Application.Infrastructure.SQLiter
{
    public interface ISQLiter
    {
        SQLiteConnection DBC();
    }
}
