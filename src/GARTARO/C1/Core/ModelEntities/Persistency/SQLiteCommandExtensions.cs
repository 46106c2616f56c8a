using System.Data.SQLite;

namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Runs the layer's commands: reads straight away, writes one at a time on the layer that owns the command.
    /// </summary>
    public static class SQLiteCommandExtensions
    {
        public static SQLiteDataReader CO_ExecuteReader(this SQLiteCommand command)
        {
            return command.ExecuteReader();
        }

        public static object CO_ExecuteScalar(this SQLiteCommand command, object owner)
        {
            lock (owner)
            {
                return command.ExecuteScalar();
            }
        }

        public static int CO_ExecuteNonQuery(this SQLiteCommand command, object owner)
        {
            lock (owner)
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
