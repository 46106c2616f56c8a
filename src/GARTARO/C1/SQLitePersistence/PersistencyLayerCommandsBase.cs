/*
 * Opens a SQLite connection to one database file, runs the embedded "Schema.sql" script when the
 * file holds no schema objects, and then prepares two reusable lookups between entity names and
 * numbers in Z_PRIMARYKEY. Subclasses build their own commands through Prepare, which adds a
 * parameter for each @NAME marker in the SQL. The lookups share one command each, so they lock it
 * around setting the parameter and executing.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GARTARO.C1.Core.ModelEntities.Persistency;

namespace GARTARO.C1.SQLitePersistence
{
    /// <summary>
    /// The connection to one catalog database file. A new file gets the schema, the document row and the entity table (Z_PRIMARYKEY).
    /// </summary>
    public abstract class PersistencyLayerCommandsBase : IDisposable
    {
        private readonly SQLiteConnection mConnection;
        private readonly SQLiteCommand mSelectEntityID;
        private readonly SQLiteCommand mSelectEntityName;

        protected PersistencyLayerCommandsBase(string databasePath)
        {
            mConnection = new SQLiteConnection("Data Source=" + databasePath);
            mConnection.Open();
            // sqlite_master lists every table, index, view and trigger, so a count of zero marks
            // an empty file and the script runs only then; COUNT(*) comes back as a 64-bit
            // integer, hence the cast to long.
            using (var countTables = Prepare("SELECT COUNT(*) FROM sqlite_master"))
            {
                if ((long)countTables.ExecuteScalar() == 0)
                {
                    // The whole resource is read into a single command text.
                    using (var reader = new StreamReader(typeof(PersistencyLayerCommandsBase).Assembly.GetManifestResourceStream("Schema.sql")))
                    using (var createSchema = Prepare(reader.ReadToEnd()))
                    {
                        createSchema.ExecuteNonQuery();
                    }
                }
            }
            // Both lookups are prepared once here and reused on every call.
            mSelectEntityID = Prepare("SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = @Z_NAME");
            mSelectEntityName = Prepare("SELECT Z_NAME FROM Z_PRIMARYKEY WHERE Z_ENT = @Z_ENT");
        }

        public long GetEntityID(string entityName)
        {
            // The parameter value is shared state between setting it and executing, so concurrent
            // callers must not interleave.
            lock (mSelectEntityID)
            {
                mSelectEntityID.Parameters["Z_NAME"].Value = entityName;
                // A name with no matching row yields no scalar, and -1 is passed as the fallback.
                return SQLObjectConverter.GetInt(mSelectEntityID.ExecuteScalar(), -1L);
            }
        }

        public string GetEntityName(long entityID)
        {
            lock (mSelectEntityName)
            {
                mSelectEntityName.Parameters["Z_ENT"].Value = entityID;
                return SQLObjectConverter.GetString(mSelectEntityName.ExecuteScalar());
            }
        }

        public void Dispose()
        {
            mConnection.Dispose();
        }

        /// <summary>
        /// A command on this connection with one parameter for each @NAME in its text.
        /// </summary>
        protected SQLiteCommand Prepare(string sql)
        {
            var command = new SQLiteCommand(sql, mConnection);
            // For "SET A=@A WHERE B=@B OR C=@A" this adds A and B only, because Distinct drops the
            // repeated name.
            foreach (string name in Regex.Matches(sql, @"@(\w+)").Select(match => match.Groups[1].Value).Distinct())
            {
                command.Parameters.Add(new SQLiteParameter(name));
            }
            return command;
        }

        /// <summary>
        /// Nulls every value so a reused command carries nothing over from its previous call.
        /// </summary>
        protected static void ClearAllParameterValues(SQLiteCommand command)
        {
            foreach (SQLiteParameter parameter in command.Parameters)
            {
                parameter.Value = null;
                // a parameter keeps the type of the first value it was given
                parameter.ResetDbType();
            }
        }
    }
}
