/*
 * A partial part of the SQLite persistence layer that builds its SQL commands once, in the
 * constructor, and then runs them through a few shared helpers. The SQL text comes from the
 * Insert, Update and ValueCommands helpers, which name each parameter after its column, so callers
 * bind values by column name. Commands with parameters are cloned before values are set, which
 * leaves the prepared templates untouched. Writes go through CO_ExecuteNonQuery with this object
 * as the lock, so they run one at a time, while reads run at once. UpdateOrInsertValue reads first
 * and then chooses between the update and the insert.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using GARTARO.C1.Core.ModelEntities.Files;
using GARTARO.C1.Core.ModelEntities.Persistency;
using GARTARO.C1.ModelEntities.FeatureSpecific;

namespace GARTARO.C1.SQLitePersistence
{
    public partial class PersistencyLayerCommands
    {
        /// <summary>
        /// Used by both the insert and the update of ZCOLLECTION, so the two commands bind the same
        /// parameter names.
        /// </summary>
        private const string CollectionColumns = "ZUUID, ZNAME, ZCOLLECTIONINDEX, ZCONTENTMODIFIEDDATE, ZSERVEDBYCAPTUREPILOT, ZCOLLAPSED, ZSEARCHCRITERIA, ZFILTERCRITERIA, "
            + "ZSMARTCRITERIA, ZCOLLECTIONSEARCHSTATS, ZSELECTIONATTRIBUTES, ZSORTORDER, ZSELECTEDRECIPENAME, ZCAPTURENAMINGNAME, ZCAPTURENAMINGTOKENBASEDFORMAT, "
            + "ZCAPTURECOUNTER, ZCAPTURECOUNTERINCREMENT, ZOUTPUTCOUNTER, ZOUTPUTCOUNTERINCREMENT, ZIMPORTCOUNTER, ZIMPORTCOUNTERINCREMENT, ZCAPTURECOLLECTIONOPTIONS, "
            + "ZPROCESSCOLLECTIONOPTIONS, ZDOCUMENT, ZPARENT, ZPROJECT, ZCAPTURECOLLECTION, ZPROCESSCOLLECTION, ZMOVETOCOLLECTION, ZTRASHCOLLECTION, ZSELECTEDINDOCUMENT, "
            + "ZALLIMAGESCOLLECTION, ZLASTCAPTURESCOLLECTION, ZLASTIMPORTSCOLLECTION, ZLASTCAPTUREDIMAGE, ZPRIMARYVARIANT, ZCOMPAREVARIANT, ZFOLDERLOCATION, "
            + "ZPROCESSDESTINATIONLOCATION, ZCAPTUREDESTINATIONLOCATION, ZSELECTSDESTINATIONLOCATION, ZTRASHDESTINATIONLOCATION";
        /// <summary>
        /// The insert adds Z_ENT in front of these columns, while the update writes only these.
        /// </summary>
        private const string PathLocationColumns = "ZWINROOT, ZMACROOT, ZRELATIVEPATH, ZISRELATIVE, ZVOLUME, ZWINATTRIBUTE";
        /// <summary>
        /// Ends in WHERE, and each count command appends its own condition. The LEFT JOIN repeats
        /// an image once per variant, so the image count uses DISTINCT. For example, one image with
        /// 3 variants gives 3 rows, counted as ImageCount 1 and VariantCount 3. An image with no
        /// variants still counts once, and its NULL variant adds 0.
        /// </summary>
        private const string CountImages = "SELECT COUNT(DISTINCT i.Z_PK) AS ImageCount, COUNT(v.Z_PK) AS VariantCount FROM ZIMAGE i LEFT JOIN ZVARIANT v ON v.ZIMAGE = i.Z_PK WHERE ";

        private DatabasePathLocationDataStore m_locationsStore;

        /// <summary>
        /// Prepared once in the constructor and kept for the object's life.
        /// </summary>
        private readonly SQLiteCommand mUpdateDocument, m_updateDocumentBackupInfo, mReplaceDocumentSetting,
            mSelectCaptureCounter, mUpdateCaptureCounter, mInsertCaptureCounter, mSelectCaptureCounterIncrement, mUpdateCaptureCounterIncrement, mInsertCaptureCounterIncrement,
            mSelectCaptureNamingName, mUpdateCaptureNamingName, mInsertCaptureNamingName,
            mSelectCaptureNamingTokenBasedFormat, mUpdateCaptureNamingTokenBasedFormat, mInsertCaptureNamingTokenBasedFormat,
            mSelectProcessingCounter, mUpdateProcessingCounter, mInsertProcessingCounter, mSelectProcessingCounterIncrement, mUpdateProcessingCounterIncrement, mInsertProcessingCounterIncrement,
            mSelectImportCounter, mUpdateImportCounter, mInsertImportCounter, mSelectImportCounterIncrement, mUpdateImportCounterIncrement, mInsertImportCounterIncrement,
            mSelectSelectedRecipe, mUpdateSelectedRecipe, mInsertSelectedRecipe, mSelectEnabledRecipes, mInsertEnabledRecipe, mDeleteEnabledRecipe,
            m_selectPathLocations, m_insertPathLocation, m_updatePathLocation,
            mInsertCollection, mUpdateCollection, mDeleteCollection, mRenameCollectionFolderPath, m_selectFolderLocationFromCollectionPk, mSelectCollections, mSelectCacheCollections,
            mInsertSelection, mSelectSelection, mDeleteSelection, mSelectVariantInCollectionLinks, mDeleteVariantCollectionLinks, mDeleteImageCollectionLinks,
            m_countCatalogAllImagesCollectionItems, mCountItemsInCollectionsForProject, m_countCatalogFolderCollectionItems, m_countInCatalogCollectionItems,
            m_countCatalogTrashCollectionItems, mCountItemsForCollectionsThatUseImageInCollectionLinks, m_selectAllFolderCollectionCounts, m_selectAllFolderCollectionContentIds;

        /// <summary>
        /// Opens the catalog database file, creating it when it is new, and prepares every command.
        /// </summary>
        public PersistencyLayerCommands(string databasePath) : base(databasePath)
        {
            // The document is always the row with Z_PK 1. The Update helper turns each listed
            // column into "COLUMN = @COLUMN".
            mUpdateDocument = Prepare(Update("ZDOCUMENT", "ZDATEMODIFIED, ZOUTPUTCOUNTER, ZOUTPUTCOUNTERINCREMENT, ZSELECTEDCOLLECTION, ZIMPORTCONFLICTCOUNTER, ZLASTBACKUPDATE, "
                + "ZLASTBACKUPROOTLOCATION, ZLASTBACKUPFOLDERLOCATION, ZHOTFOLDERDESTINATIONLOCATION, ZDOCUMENTUUID") + " WHERE Z_PK = 1");
            // Writes only the three backup columns of the same document row, leaving the others as
            // they are.
            m_updateDocumentBackupInfo = Prepare(Update("ZDOCUMENT", "ZLASTBACKUPDATE, ZLASTBACKUPROOTLOCATION, ZLASTBACKUPFOLDERLOCATION") + " WHERE Z_PK = 1");
            // The replace affects only the leading keyword, because neither the table nor its
            // columns contain "INSERT". A row that clashes on a unique or primary key is then
            // replaced instead of failing the insert.
            mReplaceDocumentSetting = Prepare(Insert("ZDOCUMENTSETTING", "Z_ENT, ZSETTINGKEY, ZSETTINGVALUE").Replace("INSERT", "INSERT OR REPLACE"));
            (mSelectCaptureCounter, mUpdateCaptureCounter, mInsertCaptureCounter) = ValueCommands("ZDOCUMENT", "ZCAPTURECOUNTER", "1");
            (mSelectCaptureCounterIncrement, mUpdateCaptureCounterIncrement, mInsertCaptureCounterIncrement) = ValueCommands("ZDOCUMENT", "ZCAPTURECOUNTERINCREMENT", "1");
            (mSelectCaptureNamingName, mUpdateCaptureNamingName, mInsertCaptureNamingName) = ValueCommands("ZDOCUMENT", "ZCAPTURENAMINGNAME", "1");
            (mSelectCaptureNamingTokenBasedFormat, mUpdateCaptureNamingTokenBasedFormat, mInsertCaptureNamingTokenBasedFormat) = ValueCommands("ZDOCUMENT", "ZCAPTURENAMINGTOKENBASEDFORMAT", "1");
            (mSelectProcessingCounter, mUpdateProcessingCounter, mInsertProcessingCounter) = ValueCommands("ZDOCUMENT", "ZOUTPUTCOUNTER", "1");
            (mSelectProcessingCounterIncrement, mUpdateProcessingCounterIncrement, mInsertProcessingCounterIncrement) = ValueCommands("ZDOCUMENT", "ZOUTPUTCOUNTERINCREMENT", "1");
            (mSelectImportCounter, mUpdateImportCounter, mInsertImportCounter) = ValueCommands("ZDOCUMENT", "ZIMPORTCOUNTER", "1");
            (mSelectImportCounterIncrement, mUpdateImportCounterIncrement, mInsertImportCounterIncrement) = ValueCommands("ZDOCUMENT", "ZIMPORTCOUNTERINCREMENT", "1");

            (mSelectSelectedRecipe, mUpdateSelectedRecipe, mInsertSelectedRecipe) = ValueCommands("ZCOLLECTION", "ZSELECTEDRECIPENAME", "@Z_PK");
            mSelectEnabledRecipes = Prepare("SELECT ZNAME FROM ZENABLEDOUTPUTRECIPE");
            mInsertEnabledRecipe = Prepare(Insert("ZENABLEDOUTPUTRECIPE", "Z_ENT, ZNAME, ZENABLEDINPROJECT"));
            // Deletes every row with that name, not just one.
            mDeleteEnabledRecipe = Prepare("DELETE FROM ZENABLEDOUTPUTRECIPE WHERE ZNAME = @ZNAME");

            // Returns all columns, so readers must look values up by column name.
            m_selectPathLocations = Prepare("SELECT * FROM ZPATHLOCATION");
            // The appended SELECT makes the command's scalar result the Z_PK that SQLite gave the
            // new row.
            m_insertPathLocation = Prepare(Insert("ZPATHLOCATION", "Z_ENT, " + PathLocationColumns) + "; SELECT last_insert_rowid()");
            m_updatePathLocation = Prepare(Update("ZPATHLOCATION", PathLocationColumns) + " WHERE Z_PK = @Z_PK");

            // ZDATECREATED is written only on insert, and the update below never touches it.
            mInsertCollection = Prepare(Insert("ZCOLLECTION", "Z_ENT, ZDATECREATED, " + CollectionColumns) + "; SELECT last_insert_rowid()");
            // ZDATEMODIFIED and ZADDEDBYUSER are written only on update.
            mUpdateCollection = Prepare(Update("ZCOLLECTION", "ZDATEMODIFIED, ZADDEDBYUSER, " + CollectionColumns) + " WHERE Z_PK = @Z_PK");
            mDeleteCollection = Prepare("DELETE FROM ZCOLLECTION WHERE Z_PK = @Z_PK");
            // Points the collection at another ZPATHLOCATION row; it does not edit any path text.
            mRenameCollectionFolderPath = Prepare(Update("ZCOLLECTION", "ZFOLDERLOCATION") + " WHERE Z_PK = @Z_PK");
            m_selectFolderLocationFromCollectionPk = Prepare("SELECT ZFOLDERLOCATION FROM ZCOLLECTION WHERE Z_PK = @Z_PK");
            mSelectCollections = Prepare("SELECT * FROM ZCOLLECTION WHERE ZDOCUMENT = @ZDOCUMENT");
            // Only the PKs of collections whose ZDOCUMENT is -1.
            mSelectCacheCollections = Prepare("SELECT Z_PK FROM ZCOLLECTION WHERE ZDOCUMENT = -1");

            mInsertSelection = Prepare(Insert("Z_SELECTEDVARIANTS", "ZSELECTEDINCOLLECTIONS, ZSELECTEDVARIANTS"));
            mSelectSelection = Prepare("SELECT ZSELECTEDVARIANTS FROM Z_SELECTEDVARIANTS WHERE ZSELECTEDINCOLLECTIONS = @ZSELECTEDINCOLLECTIONS");
            mDeleteSelection = Prepare("DELETE FROM Z_SELECTEDVARIANTS WHERE ZSELECTEDINCOLLECTIONS = @ZSELECTEDINCOLLECTIONS");
            // No filter, so every link in the table is read.
            mSelectVariantInCollectionLinks = Prepare("SELECT ZCOLLECTION, ZVARIANT FROM ZVARIANTINCOLLECTION");
            mDeleteVariantCollectionLinks = Prepare("DELETE FROM ZVARIANTINCOLLECTION WHERE ZCOLLECTION = @ZCOLLECTION");
            mDeleteImageCollectionLinks = Prepare("DELETE FROM ZIMAGEINCOLLECTION WHERE ZCOLLECTION = @ZCOLLECTION");

            m_countCatalogAllImagesCollectionItems = Prepare(CountImages + "i.ZISTRASHED = 0");
            // IN tests set membership, so an image linked to several collections of the project
            // counts once.
            mCountItemsInCollectionsForProject = Prepare(CountImages + "i.Z_PK IN (SELECT l.ZIMAGE FROM ZIMAGEINCOLLECTION l JOIN ZCOLLECTION c ON c.Z_PK = l.ZCOLLECTION WHERE c.ZPROJECT = @ZPROJECT)");
            m_countCatalogFolderCollectionItems = Prepare(CountImages + "i.ZIMAGELOCATION = @ZIMAGELOCATION");
            // Counts images whose location row is marked relative.
            m_countInCatalogCollectionItems = Prepare(CountImages + "i.ZIMAGELOCATION IN (SELECT Z_PK FROM ZPATHLOCATION WHERE ZISRELATIVE = 1)");
            m_countCatalogTrashCollectionItems = Prepare(CountImages + "i.ZISTRASHED = 1");
            mCountItemsForCollectionsThatUseImageInCollectionLinks = Prepare(CountImages + "i.Z_PK IN (SELECT ZIMAGE FROM ZIMAGEINCOLLECTION WHERE ZCOLLECTION = @ZCOLLECTION)");
            // Gives one row per folder collection, meaning any collection with a non-null
            // ZFOLDERLOCATION. The LEFT JOINs keep a folder with no images, giving it 0 and 0.
            m_selectAllFolderCollectionCounts = Prepare("SELECT c.Z_PK, COUNT(DISTINCT i.Z_PK) AS ImageCount, COUNT(v.Z_PK) AS VariantCount FROM ZCOLLECTION c "
                + "LEFT JOIN ZIMAGE i ON i.ZIMAGELOCATION = c.ZFOLDERLOCATION LEFT JOIN ZVARIANT v ON v.ZIMAGE = i.Z_PK WHERE c.ZFOLDERLOCATION IS NOT NULL GROUP BY c.Z_PK");
            // An inner join, so a collection with no images gives no rows, and each image gives
            // one row per collection. Trashed images are not filtered out.
            m_selectAllFolderCollectionContentIds = Prepare("SELECT c.Z_PK, i.Z_PK AS ZIMAGE FROM ZCOLLECTION c JOIN ZIMAGE i ON i.ZIMAGELOCATION = c.ZFOLDERLOCATION");
        }

        private static string Insert(string table, string columns)
        {
            return $"INSERT INTO {table} ({columns}) VALUES (@{columns.Replace(", ", ", @")})";
        }

        private static string Update(string table, string columns)
        {
            return $"UPDATE {table} SET " + string.Join(", ", columns.Split(", ").Select(column => $"{column} = @{column}"));
        }

        /// <summary>
        /// The select, update and insert of one column of the row <paramref name="pk"/>.
        /// </summary>
        private (SQLiteCommand, SQLiteCommand, SQLiteCommand) ValueCommands(string table, string column, string pk)
        {
            // pk is spliced into the SQL as text. "1" fixes the row, leaving the column as the
            // only parameter. "@Z_PK" makes the row key a parameter too, as in "SELECT
            // ZSELECTEDRECIPENAME FROM ZCOLLECTION WHERE Z_PK = @Z_PK". The insert writes Z_PK
            // explicitly, so the new row gets that key.
            return (Prepare($"SELECT {column} FROM {table} WHERE Z_PK = {pk}"),
                Prepare($"UPDATE {table} SET {column} = @{column} WHERE Z_PK = {pk}"),
                Prepare($"INSERT INTO {table} (Z_PK, {column}) VALUES ({pk}, @{column})"));
        }

        /// <summary>
        /// Updates a value in place, or inserts it when <paramref name="select"/> finds no row. Z_PK gets <paramref name="collectionPK"/>, the other parameter the value.
        /// </summary>
        private void UpdateOrInsertValue(object value, SQLiteCommand select, SQLiteCommand update, SQLiteCommand insert, long? collectionPK)
        {
            bool exists;
            // The select gets the same values as the write; only its Z_PK parameter, if it has
            // one, matters.
            using (var dbCommand = CloneWithValues(select, value, collectionPK))
            using (var reader = dbCommand.CO_ExecuteReader())
            {
                // True when any row exists, even one whose column is NULL; only a missing row
                // leads to the insert.
                exists = reader.Read();
            }
            // The reader is disposed before this write begins.
            using (var dbCommand = CloneWithValues(exists ? update : insert, value, collectionPK))
            {
                // Locks on this layer, so writes from different threads run one after another.
                dbCommand.CO_ExecuteNonQuery(this);
            }
        }

        private static SQLiteCommand CloneWithValues(SQLiteCommand command, object value, long? collectionPK)
        {
            // Cloned so the values set below stay off the shared prepared command.
            var clone = (SQLiteCommand)command.Clone();
            foreach (SQLiteParameter parameter in clone.Parameters)
            {
                // Matches the bare name "Z_PK", so it expects parameters named without the '@'.
                // Every other parameter gets the same value. For ZCOLLECTION, Z_PK gets
                // collectionPK and ZSELECTEDRECIPENAME gets the recipe name. For the ZDOCUMENT
                // commands there is no Z_PK parameter, so only the column gets the value.
                parameter.Value = parameter.ParameterName == "Z_PK" ? collectionPK : value;
            }
            return clone;
        }

        private void DeleteVariantCollectionLinks(long collectionId)
        {
            // Removes every variant link of the collection.
            DeleteCollectionLinks(mDeleteVariantCollectionLinks, collectionId);
        }

        private void DeleteImageCollectionLinks(long collectionId)
        {
            // Removes every image link of the collection.
            DeleteCollectionLinks(mDeleteImageCollectionLinks, collectionId);
        }

        private void DeleteCollectionLinks(SQLiteCommand command, long collectionId)
        {
            // Cloned so the collection key is not left set on the shared command.
            using (var dbCommand = (SQLiteCommand)command.Clone())
            {
                // Expects the prepared command to hold a parameter named ZCOLLECTION.
                dbCommand.Parameters["ZCOLLECTION"].Value = collectionId;
                // Written under the layer's lock, like the other writes.
                dbCommand.CO_ExecuteNonQuery(this);
            }
        }

        private List<VariantInCollectionLinkDatabaseData> GetAllVariantInCollectionLinks()
        {
            var links = new List<VariantInCollectionLinkDatabaseData>();
            // This command has no parameters, so it runs without a clone and outside the lock.
            using (var reader = mSelectVariantInCollectionLinks.CO_ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL column becomes -1, the value used for a key that is not stored.
                    links.Add(new VariantInCollectionLinkDatabaseData(SQLObjectConverter.GetInt(reader["ZCOLLECTION"], -1L), SQLObjectConverter.GetInt(reader["ZVARIANT"], -1L)));
                }
            }
            return links;
        }

        private static long? GetVariantDbIdOrNull(IVariant variant)
        {
            // A negative ID means the variant is not in the database yet. For example, DatabaseID
            // 42 gives 42, while -1 or a null variant gives null.
            return variant == null || variant.DatabaseID < 0 ? null : variant.DatabaseID;
        }
    }
}
