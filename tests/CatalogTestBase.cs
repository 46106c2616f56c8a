/*
 * Each test (xUnit makes a new instance per test) gets a fresh catalog file in its own temporary
 * folder and a Session whose FolderPath is that folder. Open builds the layer on the file and then
 * calls GetPathLocationsStore with the folder, before tests use the parameterless overload. Reopen
 * repeats this so a test can check what survived in the file. Dispose closes the layer before
 * deleting the folder recursively.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Example;
using GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors;
using GARTARO.C1.SQLitePersistence;
using Xunit;

namespace GARTARO.C1.SQLitePersistence.Tests
{
    /// <summary>A new catalog database file in a folder of its own, opened as the program opens it.</summary>
    public abstract class CatalogTestBase : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the folder already exists when
        /// Session and the first layer are made.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("catalog").FullName;
        protected readonly Session Session;
        protected PersistencyLayerCommands Layer;

        protected CatalogTestBase()
        {
            Session = new Session { FolderPath = Folder };
            Layer = Open();
        }

        protected PersistencyLayerCommands Open()
        {
            var layer = new PersistencyLayerCommands(Path.Combine(Folder, "catalog.cocatalogdb"));
            layer.GetPathLocationsStore(Folder);
            return layer;
        }

        protected void Reopen()
        {
            Layer.Dispose();
            Layer = Open();
        }

        /// <summary>Runs SQL on the file through a connection of its own and gives the first value back.</summary>
        protected object Sql(string sql)
        {
            using var connection = new SQLiteConnection("Data Source=" + Path.Combine(Folder, "catalog.cocatalogdb"));
            connection.Open();
            using var command = new SQLiteCommand(sql, connection);
            // ExecuteScalar gives null when no row comes back and DBNull.Value for an SQL NULL,
            // and tests compare against these values as they stand.
            return command.ExecuteScalar();
        }

        protected T Insert<T>(T collection, string entityName) where T : Collection
        {
            Assert.Equal(DbResult.Success, Layer.InsertCollection(collection, Layer.GetEntityID(entityName), Session));
            return collection;
        }

        public void Dispose()
        {
            Layer.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
