/*
 * Checks how the layer saves document-level data from the Session: the document row and its
 * settings, the naming counters, the output recipes and the backup information. Each test sets
 * Session properties and calls one Update method, sometimes twice, to see whether rows are
 * replaced or added. It then reads the columns back through Sql or the layer's own getters. Stored
 * dates are compared after conversion with SQLObjectConverter.Single2Date.
 */
using System;
using System.Linq;
using Example;
using GARTARO.C1.Core.ModelEntities.FeatureSpecific;
using GARTARO.C1.Core.ModelEntities.Persistency;
using Xunit;

namespace GARTARO.C1.SQLitePersistence.Tests
{
    public class DocumentTests : CatalogTestBase
    {
        [Fact]
        public void UpdateDocumentWritesTheRowAndReplacesTheSixSettings()
        {
            var modified = new DateTime(2026, 11, 30, 18, 15, 0, DateTimeKind.Local);
            Session.DocumentDateModified = modified;
            Session.DocumentImportConflictCounter = 3;
            Session.BarcodeValue = "first";
            Layer.UpdateDocument(Session);
            // Updating twice with a changed barcode shows that the settings are replaced: six rows
            // remain, not twelve, and the stored value is the second one.
            Session.BarcodeValue = "second";
            Layer.UpdateDocument(Session);

            // The local date must come back unchanged after passing through the stored value and
            // Single2Date.
            Assert.Equal(modified, SQLObjectConverter.Single2Date(Sql("SELECT ZDATEMODIFIED FROM ZDOCUMENT")));
            Assert.Equal(Session.DocumentUUID + " 3", Sql("SELECT ZDOCUMENTUUID || ' ' || ZIMPORTCONFLICTCOUNTER FROM ZDOCUMENT WHERE Z_PK = 1"));
            Assert.Equal(6L, Sql("SELECT COUNT(*) FROM ZDOCUMENTSETTING"));
            Assert.Equal("second", Sql("SELECT ZSETTINGVALUE FROM ZDOCUMENTSETTING WHERE ZSETTINGKEY = 'BarcodeValue'"));
            Assert.Equal(Layer.GetEntityID("DocumentSetting"), Sql("SELECT DISTINCT Z_ENT FROM ZDOCUMENTSETTING"));
        }

        [Fact]
        public void NamingAndCountersAreUpdatedInPlace_OrInsertedWhenTheDocumentRowIsMissing()
        {
            const string Columns = "SELECT ZCAPTURECOUNTER || ' ' || ZCAPTURECOUNTERINCREMENT || ' ' || ZCAPTURENAMINGNAME || ' ' || ZCAPTURENAMINGTOKENBASEDFORMAT || ' ' "
                + "|| ZOUTPUTCOUNTER || ' ' || ZOUTPUTCOUNTERINCREMENT || ' ' || ZIMPORTCOUNTER || ' ' || ZIMPORTCOUNTERINCREMENT FROM ZDOCUMENT";
            Session.CaptureNamingCounter = 12;
            Session.CaptureNamingCounterIncrement = 2;
            Session.CaptureNamingName = "Shoot";
            Session.CaptureNamingTokenBasedFormat = "[Counter]";
            Session.OutputCounter = 7;
            Session.OutputCounterIncrement = 3;
            Session.ImportNamingCounter = 40;
            Session.ImportNamingCounterIncrement = 5;
            Layer.UpdateDocumentNamingAndCounters(Session);
            Assert.Equal("12 2 Shoot [Counter] 7 3 40 5", Sql(Columns));

            // With the document row deleted, the same call inserts it again as Z_PK 1. Every
            // column is taken from the session, and the capture counter is now 13.
            Sql("DELETE FROM ZDOCUMENT");
            Session.CaptureNamingCounter = 13;
            Layer.UpdateDocumentNamingAndCounters(Session);
            Assert.Equal("13 2 Shoot [Counter] 7 3 40 5", Sql(Columns));
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM ZDOCUMENT WHERE Z_PK = 1"));
        }

        [Fact]
        public void EnabledRecipesFollowTheDocumentAndTheSelectedDestinationIsStoredOnTheRoot()
        {
            Session.RootCollection = Insert(new Collection("Root"), "Album");
            Session.OutputRecipes.AddRange(new[] { "JPEG", "TIFF" });
            Session.IsOutputRecipesDirty = true;
            Session.DestinationDocumentManager.SelectedDestination = new DestinationDocument { Name = "TIFF" };
            // Session is passed as both arguments. The second update swaps JPEG for PNG and the
            // stored list must follow. The list is compared sorted, since its order is not
            // checked. GetSelectedRecipes returns the selected destination's name for the root
            // collection.
            Layer.UpdateDocumentRecipe(Session, Session);
            Session.OutputRecipes.Remove("JPEG");
            Session.OutputRecipes.Add("PNG");
            Session.IsOutputRecipesDirty = true;
            Layer.UpdateDocumentRecipe(Session, Session);

            Assert.Equal(new[] { "PNG", "TIFF" }, Layer.GetOutputRecipesCollection().OrderBy(name => name));
            Assert.Equal("TIFF", Layer.GetSelectedRecipes(((Collection)Session.RootCollection).DatabaseID));
            Assert.False(Session.IsOutputRecipesDirty);
        }

        [Fact]
        public void RecipesAreLeftAloneWhenNotDirty_AndSavedWithoutADestination()
        {
            var root = Insert(new Collection("Root"), "Album");
            Session.RootCollection = root;
            Session.OutputRecipes.Add("JPEG");
            // IsOutputRecipesDirty is still false here, so JPEG is not written. Once the flag is
            // set, the same call stores it, and with no selected destination the root has no
            // selected recipe.
            Layer.UpdateDocumentRecipe(Session, Session);
            Assert.Empty(Layer.GetOutputRecipesCollection());

            Session.IsOutputRecipesDirty = true;
            Layer.UpdateDocumentRecipe(Session, Session);
            Assert.Equal(new[] { "JPEG" }, Layer.GetOutputRecipesCollection());
            Assert.Null(Layer.GetSelectedRecipes(root.DatabaseID));
        }

        [Fact]
        public void BackupInfoStoresTheDateAndBothFoldersAsLocations()
        {
            var backupDate = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Local);
            // The date goes into ZLASTBACKUPDATE. Both folders become path locations whose keys
            // are kept in the document row and resolve back to the same full paths.
            Layer.UpdateBackupInfo(backupDate, "/backups", "/backups/catalog");

            var store = Layer.GetPathLocationsStore();
            Assert.Equal(backupDate, SQLObjectConverter.Single2Date(Sql("SELECT ZLASTBACKUPDATE FROM ZDOCUMENT")));
            Assert.Equal("/backups", store.FromID((long)Sql("SELECT ZLASTBACKUPROOTLOCATION FROM ZDOCUMENT")).CrossPlatformPath.FullPath);
            Assert.Equal("/backups/catalog", store.FromID((long)Sql("SELECT ZLASTBACKUPFOLDERLOCATION FROM ZDOCUMENT")).CrossPlatformPath.FullPath);
        }
    }
}
