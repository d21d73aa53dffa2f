/*
 * Builds SQLite text that turns a column of .NET ticks into a date through unixepoch seconds.
 */
namespace Eldavo.RalveNix.Core.Utils
{
    public static class SqliteHelpers
    {
        public static string TicksParaDate(string coluna)
        {
            long ticksRelojEpoch = 621355968000000000;
            int ticksPorSegundo = 10000000;

            return string.Format("date(({0} - {1})/{2}, 'unixepoch')", coluna, ticksRelojEpoch, ticksPorSegundo);
        }
    }
}
