/*
 * Persists a document's state to SQLite and reads parts of it back. The state covers the main
 * document row, per-key document settings, naming counters, enabled output recipes and the
 * selected recipe, path locations used by side-car files, per-collection media selections and the
 * collection list. Most writers clone a prepared command field, fill its named parameters and run
 * it through the CO_ExecuteNonQuery/CO_ExecuteScalar/CO_ExecuteReader helpers, while a few reuse
 * the shared field directly. Path keys are resolved through m_locationsStore, which
 * GetPathLocationsStore(string) creates lazily, so that store must exist before GetLocationPK,
 * ProcessLocation or the collection loader use it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using GARTARO.C1.Core;
using GARTARO.C1.Core.Interfaces;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors;
using GARTARO.C1.Core.ModelEntities.Persistency;
using GARTARO.C1.Framework;
using GARTARO.C1.ModelEntities.FeatureSpecific;
using GARTARO.DataCore;
using GARTARO.ResharperAnnotations;
using System.Threading;
using System.Data.SQLite;
using GARTARO.C1.Core.ModelEntities.FeatureSpecific;
using GARTARO.C1.Core.ModelEntities.Internals.Document;



namespace GARTARO.C1.SQLitePersistence
{
    public partial class PersistencyLayerCommands : PersistencyLayerCommandsBase, IPersistenceService, ILocationStoreUpdaterNeededForDatabasePathLocationDataStore, ISideCarStore, IProcessHistoryProvider
    {
        #region document

        /// <summary>
        /// Writes the main document row first, then six setting entries with one replace command
        /// per key. It returns Success unconditionally, so any failure reaches the caller only as
        /// an exception from one of the command calls.
        /// </summary>
        public DbResult UpdateDocument([NotNull] IPersistencyDocumentData documentData)
        {
            //Updating main document info
            using (var dbCommand = (SQLiteCommand)mUpdateDocument.Clone())
            {
                // A document with no modification date is stamped with the current local time, so
                // this column is never written as null.
                dbCommand.Parameters["ZDATEMODIFIED"].Value = SQLObjectConverter.Date2Single(documentData.DocumentDateModified ?? DateTime.Now);
                dbCommand.Parameters["ZOUTPUTCOUNTER"].Value = documentData.OutputCounter;
                dbCommand.Parameters["ZOUTPUTCOUNTERINCREMENT"].Value = documentData.OutputCounterIncrement;
                dbCommand.Parameters["ZSELECTEDCOLLECTION"].Value = documentData.SelectedCollectionPK;
                dbCommand.Parameters["ZIMPORTCONFLICTCOUNTER"].Value = documentData.DocumentImportConflictCounter;
                // A missing backup date is stored as null and is not converted, unlike the
                // modification date above.
                dbCommand.Parameters["ZLASTBACKUPDATE"].Value = documentData.LastDocumentBackupDate.HasValue ? SQLObjectConverter.Date2Single(documentData.LastDocumentBackupDate.Value) : null;
                dbCommand.Parameters["ZLASTBACKUPROOTLOCATION"].Value = documentData.LastBackupRootLocation;
                dbCommand.Parameters["ZLASTBACKUPFOLDERLOCATION"].Value = documentData.LastBackupFolderLocation;
                dbCommand.Parameters["ZHOTFOLDERDESTINATIONLOCATION"].Value = documentData.HotFolderPathLocation;
                dbCommand.Parameters["ZDOCUMENTUUID"].Value = documentData.DocumentUUID;
          
                dbCommand.CO_ExecuteNonQuery(this);
            }

            // Settings are stored as separate key/value rows, one per key, and are not columns of
            // the document row, so each value needs its own command.
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingBarcodeValueKey, documentData.BarcodeValue);
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingNextCaptureKeywordsKey, documentData.NextCaptureKeywords);
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingNextCaptureMetadataKey, documentData.NextCaptureMetadata);
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingNextCaptureBackupEnabledKey, documentData.NextCaptureBackupEnabled);
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingNextCaptureBackupDestinationKey, documentData.NextCaptureBackupDestination);
            UpdateValueInDocumentSettings(DocumentSettingKeysManagedWrapper.DocumentSettingGuidesSettingsKey, documentData.GuidesSettings);

            return DbResult.Success;
        }

        /// <summary>
        /// Stores a single setting value on a fresh clone of the replace command, so the shared
        /// command's parameters are left untouched.
        /// </summary>
        private void UpdateValueInDocumentSettings(string argKey, object argValue)
        {
            using (SQLiteCommand dbCommand = (SQLiteCommand)mReplaceDocumentSetting.Clone())
            {
                // The entity id is looked up by the DocumentSetting type name, and every setting
                // row carries that same id.
                dbCommand.Parameters["Z_ENT"].Value = GetEntityID(nameof(DocumentSetting));
                dbCommand.Parameters["ZSETTINGKEY"].Value = argKey;
                dbCommand.Parameters["ZSETTINGVALUE"].Value = argValue;

                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each counter or naming value passes through UpdateOrInsertValue with its own
        /// select/update/insert command trio. The trailing null stands where UpdateDocumentRecipe
        /// passes a collection key.
        /// </summary>
        public void UpdateDocumentNamingAndCounters(IPersistentDocument document)
        {
            //capture
            UpdateOrInsertValue(document.CaptureNamingCounter, mSelectCaptureCounter, mUpdateCaptureCounter, mInsertCaptureCounter, null);
            UpdateOrInsertValue(document.CaptureNamingCounterIncrement, mSelectCaptureCounterIncrement, mUpdateCaptureCounterIncrement, mInsertCaptureCounterIncrement, null);
            UpdateOrInsertValue(document.CaptureNamingName, mSelectCaptureNamingName, mUpdateCaptureNamingName, mInsertCaptureNamingName, null);
            UpdateOrInsertValue(document.CaptureNamingTokenBasedFormat, mSelectCaptureNamingTokenBasedFormat, mUpdateCaptureNamingTokenBasedFormat, mInsertCaptureNamingTokenBasedFormat, null);

            //processing
            UpdateOrInsertValue(document.OutputCounter, mSelectProcessingCounter, mUpdateProcessingCounter, mInsertProcessingCounter, null);
            UpdateOrInsertValue(document.OutputCounterIncrement, mSelectProcessingCounterIncrement, mUpdateProcessingCounterIncrement, mInsertProcessingCounterIncrement, null);

            //Import
            UpdateOrInsertValue(document.ImportNamingCounter, mSelectImportCounter, mUpdateImportCounter, mInsertImportCounter, null);
            UpdateOrInsertValue(document.ImportNamingCounterIncrement, mSelectImportCounterIncrement, mUpdateImportCounterIncrement, mInsertImportCounterIncrement, null);
        }

        /// <summary>
        /// Returns the distinct recipe names of the enabled-recipe rows in first-seen order. Rows
        /// whose ZNAME is not a string (for example NULL) are skipped. Rows "A", "B", "A", NULL
        /// give ["A", "B"].
        /// </summary>
        public List<string> GetOutputRecipesCollection()
        {
            List<string> result = new List<string>();

            using (var reader = GetOutputRecipes())
            {
                if (reader.HasRows)
                    while (reader.Read())
                    {
                        var recipeName = reader["ZNAME"] as string;
                        if (recipeName != null)
                            if (!result.Contains(recipeName))
                                result.Add(recipeName);
                    }
            }

            return result;
        }

        /// <summary>
        /// The two paths are turned into location keys through GetLocationPK, so they are
        /// registered in the location store as a side effect before the document row is updated.
        /// </summary>
        public void UpdateBackupInfo(DateTime backupDateTime, string backupRootPath, string backupDocumentFolderPath)
        {
            using (var dbCommand = (SQLiteCommand)m_updateDocumentBackupInfo.Clone())
            {
                dbCommand.Parameters["ZLASTBACKUPDATE"].Value = SQLObjectConverter.Date2Single(backupDateTime);
                dbCommand.Parameters["ZLASTBACKUPROOTLOCATION"].Value = GetLocationPK(new CrossPlatformPath(backupRootPath, false));
                dbCommand.Parameters["ZLASTBACKUPFOLDERLOCATION"].Value = GetLocationPK(new CrossPlatformPath(backupDocumentFolderPath, false));

                dbCommand.CO_ExecuteNonQuery(this);
            }
        }

        /// <summary>
        /// Sets the key on the shared command itself and not on a clone, so the value stays on the
        /// field after the call. The scalar result is read back as a string.
        /// </summary>
        public string GetSelectedRecipes(long collectionPk)
        {
            mSelectSelectedRecipe.Parameters["Z_PK"].Value = collectionPk;
            return SQLObjectConverter.GetString(mSelectSelectedRecipe.CO_ExecuteScalar(this));
        }

        private void DeleteOutputRecipe(string recipeName)
        {
            mDeleteEnabledRecipe.Parameters["ZNAME"].Value = recipeName;
            mDeleteEnabledRecipe.CO_ExecuteNonQuery(this);
        }

        private SQLiteDataReader GetOutputRecipes()
        {
            // The caller owns the returned reader and must dispose it.
            return mSelectEnabledRecipes.CO_ExecuteReader();
        }

        /// <summary>
        /// Reconciles the stored enabled recipes with the document's list, but only when the dirty
        /// flag is set. For example, with stored [A, B] and a document list of [B, C], C is
        /// inserted, B is struck from the working list, and the leftover A is deleted.
        /// </summary>
        public void UpdateDocumentRecipe(IDocumentContentProvider documentProvider, IPersistentDocument document)
        {
            if (!document.IsOutputRecipesDirty)
                return;
            // This working list ends up holding only the names that are stored but no longer
            // wanted.
            List<string> currentOutputNames = GetOutputRecipesCollection();

            foreach (string recipeName in document.OutputRecipes)
            {
                if (!currentOutputNames.Contains(recipeName))
                    InsertOutputName(recipeName);
                else
                    currentOutputNames.Remove(recipeName);
            }

            // After the loop, any names still in the list are absent from the document, so they
            // are deleted.
            foreach (string outputNameToDelete in currentOutputNames)
            {
                DeleteOutputRecipe(outputNameToDelete);
            }

            //Save selected recipes
            var destinationDocumentManager = documentProvider.DestinationDocumentManager;
            // The selected recipe is saved only when a destination manager exists and has a
            // selection. It is keyed to the root collection's DatabaseID, and the cast throws if
            // the root collection is not an IPersistencyCollection.
            if (destinationDocumentManager?.SelectedDestination != null)
            {
                UpdateOrInsertValue(destinationDocumentManager.SelectedDestination.Name, this.mSelectSelectedRecipe, mUpdateSelectedRecipe, mInsertSelectedRecipe, ((IPersistencyCollection)document.RootCollection).DatabaseID);
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataLayer, "Selected recipe saved into the database: " + destinationDocumentManager.SelectedDestination.Name);
            }
            else
                Log.LogLineAndDebugFail("No destination to save");

            // The flag is cleared even when no destination could be saved, so later calls return
            // early until something sets it again.
            document.IsOutputRecipesDirty = false;
        }

        /// <summary>
        /// Inserts one enabled-recipe row with ZENABLEDINPROJECT set to 1, and the scalar result is
        /// discarded.
        /// </summary>
        private void InsertOutputName(string recipeName)
        {
            using (var dbCommand = (SQLiteCommand)mInsertEnabledRecipe.Clone())
            {
                dbCommand.Parameters["Z_ENT"].Value = GetEntityID(nameof(EnabledOutputRecipe));
                dbCommand.Parameters["ZNAME"].Value = recipeName;
                dbCommand.Parameters["ZENABLEDINPROJECT"].Value = 1;

                // Holding the connection lock keeps this execution from interleaving with other
                // code that locks the same connection.
                lock (dbCommand.Connection)
                {
                    dbCommand.CO_ExecuteScalar(this);
                }
            }
        }

        #endregion document

        #region side car files

        /// <summary>
        /// Reads every path-location row into entries bound to the given document folder. A primary
        /// key that cannot be read becomes -1. A ConcurrentBag does not promise any enumeration
        /// order, so callers must not rely on row order.
        /// </summary>
        public IEnumerable<PathLocationEntry> GetPathLocations(string argDocumentFolderPath)
        {
            var result = new ConcurrentBag<PathLocationEntry>();
            using (var reader = m_selectPathLocations.CO_ExecuteReader())
            {
                while (reader.Read())
                {
                    var pk = SQLObjectConverter.GetInt(reader["Z_PK"], -1L);

                    var win = SQLObjectConverter.GetString(reader["ZWINROOT"]);
                    var mac = SQLObjectConverter.GetString(reader["ZMACROOT"]);
                    var rel = SQLObjectConverter.GetString(reader["ZRELATIVEPATH"]);

                    var isRelative = SQLObjectConverter.GetBool(reader["ZISRELATIVE"]);
                    var volume = SQLObjectConverter.GetString(reader["ZVOLUME"]);
                    var winAttribute = SQLObjectConverter.GetString(reader["ZWINATTRIBUTE"]);

                    var item = new PathLocationEntry(pk, win, mac, rel, isRelative, volume, winAttribute, argDocumentFolderPath);

                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the key for a path, inserting a new row only if the store has no matching entry.
        /// Parameters are filled before the lock, while the existence check, the insert and the
        /// cache update all happen under the connection lock, so two callers cannot both insert the
        /// same path.
        /// </summary>
        public long InsertNewPathLocation(CrossPlatformPath cpp, DatabasePathLocationDataStore databasePathLocationDataStore, string argDocumentFolderPath)
        {
            using (var cmd = (SQLiteCommand)m_insertPathLocation.Clone())
            {
                string name;
                string root;
                string relativePath;
                string theToken;
                string volumeKey;
                string volumeName;
                bool isRelativePath;
                string volumeAttribute;

                cpp.GetPersistencyData(out root, out name, out relativePath, out theToken, out volumeKey, out isRelativePath, out volumeName, out volumeAttribute);

                cmd.Parameters["Z_ENT"].Value = GetEntityID(nameof(PathLocation));
                cmd.Parameters["ZWINROOT"].Value = root;
                // On Windows, backslashes become forward slashes, so "C:\a" is stored as "C:/a".
                // On a platform whose separator is already '/', this replace changes nothing.
                cmd.Parameters["ZMACROOT"].Value = name.Replace(System.IO.Path.DirectorySeparatorChar, '/');
                cmd.Parameters["ZRELATIVEPATH"].Value = relativePath;
                cmd.Parameters["ZISRELATIVE"].Value = isRelativePath ? 1 : 0;
                cmd.Parameters["ZVOLUME"].Value = volumeName;
                cmd.Parameters["ZWINATTRIBUTE"].Value = volumeAttribute;

                lock (cmd.Connection)
                {
                    var existingEntry = databasePathLocationDataStore.FromCrossPlatformPath(cpp);
                    if (existingEntry != null)
                    {
                        // An existing entry short-circuits the call, and the prepared insert is
                        // never executed.
                        return existingEntry.PK;
                    }
                
                    // The cast requires the insert command to return the new key as a long. The
                    // new entry is then added to the store so that later lookups find it without
                    // another insert.
                    var result = (long)cmd.CO_ExecuteScalar(this);
                    var entry = new PathLocationEntry(result, root, name, relativePath, isRelativePath, volumeName, volumeAttribute, argDocumentFolderPath);
                    databasePathLocationDataStore.Locations.Add(entry);
                    return result;
                }
            }
        }

        /// <summary>
        /// A null path maps to a null key, and any other path is resolved or registered by
        /// m_locationsStore.AddNew.
        /// </summary>
        private long? GetLocationPK(CrossPlatformPath crossPlatformPath)
        {
            if (crossPlatformPath == null)
                return null;

            return m_locationsStore.AddNew(crossPlatformPath);
        }

        /// <summary>
        /// Rewrites the existing row identified by the old location's DatabaseId with the new
        /// path's persistence data, so the row keeps its key.
        /// </summary>
        private void UpdateLocation(ILocationIdentificationData databaseFolderLocationData, CrossPlatformPath newFolderLocationData)
        {
            using (var dbCommand = (SQLiteCommand)m_updatePathLocation.Clone())
            {
                string name;
                string root;
                string relativePath;
                string theToken;
                string volumeKey;
                string volumeName;
                bool isRelativePath;
                string volumeAttribute;

                newFolderLocationData.GetPersistencyData(out root, out name, out relativePath, out theToken, out volumeKey, out isRelativePath, out volumeName, out volumeAttribute);

                dbCommand.Parameters["Z_PK"].Value = databaseFolderLocationData.DatabaseId;
                dbCommand.Parameters["ZWINROOT"].Value = root;
                // A null name is written as an empty string.
                dbCommand.Parameters["ZMACROOT"].Value = name?.Replace(System.IO.Path.DirectorySeparatorChar, '/') ?? String.Empty;
                dbCommand.Parameters["ZRELATIVEPATH"].Value = relativePath;
                dbCommand.Parameters["ZISRELATIVE"].Value = isRelativePath ? 1 : 0;
                dbCommand.Parameters["ZVOLUME"].Value = volumeName;
                dbCommand.Parameters["ZWINATTRIBUTE"].Value = volumeAttribute;

                dbCommand.CO_ExecuteNonQuery(this);
            }
        }

        /// <summary>
        /// Wraps GetLocationPK for callers that need a positive key. On failure argKey stays -1, a
        /// debug failure is logged and false is returned. A null path, a null key or a key below 1
        /// (for example 0) counts as failure.
        /// </summary>
        private bool TryGetLocationPK(CrossPlatformPath argPath, out long argKey)
        {
            argKey = -1L;
            if (argPath == null)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataLayer, "The location is not valid");
                return false;
            }

            var locationPK = GetLocationPK(argPath);
            if (locationPK == null || locationPK < 1L)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.DataLayer, "The location could not be found in the database");
                return false;
            }
            argKey = locationPK.Value;

            return true;
        }

        /// <summary>
        /// Locks the shared command so that setting the parameter and reading the result cannot
        /// interleave between threads. The method returns the first column of the first row only
        /// when it is a long, so a missing row or a NULL folder location gives -1.
        /// </summary>
        public long GetFolderLocationFromCollectionPk(long argCollectionId)
        {
            lock (m_selectFolderLocationFromCollectionPk)
            {
                m_selectFolderLocationFromCollectionPk.Parameters["Z_PK"].Value = argCollectionId;
                using (var collectionReader = m_selectFolderLocationFromCollectionPk.CO_ExecuteReader())
                {
                    if (collectionReader.Read() && collectionReader[0] is long)
                    {
                        return (long)collectionReader[0];
                    }
                }

                return -1L;
            }
        }

        /// <summary>
        /// Returns the current store without creating it, so the result is null until the overload
        /// that takes a path has run.
        /// </summary>
        public DatabasePathLocationDataStore GetPathLocationsStore()
        {
            return m_locationsStore;
        }

        /// <summary>
        /// Creates the store on first use only, and later calls return that same store and ignore
        /// the path passed in.
        /// </summary>
        public DatabasePathLocationDataStore GetPathLocationsStore(string documentFolderPath)
        {
            if (m_locationsStore == null)
            {
                m_locationsStore = DatabasePathLocationDataStore.Create(this, documentFolderPath);
            }
            return m_locationsStore;
        }

        /// <summary>
        /// Resolves the database key for a location and returns -1 for null input. The path is
        /// registered again when the key is -1, when the store has no entry for the key, or when
        /// the stored path differs. For example, key 5 with a changed path gets the key that
        /// GetLocationPK returns for the new path, and that key is written back into argData.
        /// </summary>
        private long ProcessLocation(ILocationIdentificationData argData)
        {
            long result = -1L;

            if (argData == null)
                return result;

            var currentFolderCpp = m_locationsStore.FromID(argData.DatabaseId);

            var locationChanged = currentFolderCpp == null || !currentFolderCpp.CrossPlatformPath.ArePathsEqual(argData.PathDetails);

            if (argData.DatabaseId == -1L || locationChanged)
            {
                var imageLocationID = GetLocationPK(argData.PathDetails);

                // If registration yields no key, argData keeps its previous DatabaseId, and that
                // value is what the method returns.
                if (!imageLocationID.HasValue)
                    Log.LogLineAndDebugFail("The location ID cannot be NULL for an image");
                else
                    argData.DatabaseId = imageLocationID.Value;

                result = argData.DatabaseId;
            }
            else
            {
                result = argData.DatabaseId;
            }
            return result;
        }

        #endregion side car files

        #region media selection

        /// <summary>
        /// Links a variant to a collection as a selection row, but only when the collection is
        /// persistent and both keys are known. Otherwise it logs a debug failure and returns
        /// Failure without touching the database.
        /// </summary>
        private DbResult InsertSelection(ICollection c, long variantId)
        {
            var pc = c as IPersistencyCollection;
            if (pc == null || pc.DatabaseID == -1L || variantId == -1L)
            {
                Log.LogLineAndDebugFail("Error: InsertSelection Collection of wrong type or Collection/Variant not in database");
                return DbResult.Failure;
            }

            using (var dbCommand = (SQLiteCommand)mInsertSelection.Clone())
            {
                dbCommand.Parameters["ZSELECTEDINCOLLECTIONS"].Value = pc.DatabaseID;
                dbCommand.Parameters["ZSELECTEDVARIANTS"].Value = variantId;

                lock (dbCommand.Connection)
                {
                    dbCommand.CO_ExecuteNonQuery(this);
                }

                return DbResult.Success;
            }
        }

        /// <summary>
        /// Passed as a delegate to CollectionDataFactory.Read. It reuses the shared command, and
        /// the caller must dispose the reader before the next call changes the parameter.
        /// </summary>
        private SQLiteDataReader GetSelection(long dbID)
        {
            mSelectSelection.Parameters["ZSELECTEDINCOLLECTIONS"].Value = dbID;
            return mSelectSelection.CO_ExecuteReader();
        }

        /// <summary>
        /// Removes the selection rows matched by the collection's DatabaseID. A collection that is
        /// not an IPersistencyCollection raises ArgumentNullException even when the argument itself
        /// is not null.
        /// </summary>
        private DbResult DeleteSelection(ICollection c)
        {
            var pc = c as IPersistencyCollection;
            if (pc == null)
                throw new ArgumentNullException("collection");

            using (var dbCommand = (SQLiteCommand)mDeleteSelection.Clone())
            {
                dbCommand.Parameters["ZSELECTEDINCOLLECTIONS"].Value = pc.DatabaseID;
                dbCommand.CO_ExecuteNonQuery(this);

                return DbResult.Success;
            }
        }

        #endregion media selection

        #region collections

        /// <summary>
        /// Builds every collection of the document. It first loads folder counts and content ids
        /// into a cache and groups all variant links by collection id, then reads collection rows
        /// one at a time. A cancelled load returns Cancelled, and result keeps the collections
        /// built so far.
        /// </summary>
        public DbResult TryGetCollections(IPersistencyDocumentData argDocumentData, CancellationToken argAbort, out List<DatabaseCollectionData> result)
        {
            result = new List<DatabaseCollectionData>();

            var countCache = new FolderCollectionCountCache();
            using (var reader = GetAllFolderCollectionCounts())
            {
                countCache.SetData(reader);
            }

            using (var reader = GetAllFolderCollectionContentIds())
            {
                countCache.SetImageIds(reader);
            }

            // Grouping first makes each collection id a unique key, so ToDictionary cannot hit
            // duplicate keys.
            var allLinks = (from IVariantInCollectionLinkDatabaseData link in GetAllVariantInCollectionLinks()
                            group link by link.CollectionId into linkGroup
                            select linkGroup)
                    .ToDictionary(group => @group.Key, group => group.ToList());


            using (var reader = GetCollections(argDocumentData.DocumentPK))
            {
                while (reader.Read())
                {
                    // Cancellation is checked both before and after each collection is built,
                    // because building one can be slow.
                    if (argAbort.IsCancellationRequested)
                        return DbResult.Cancelled;

                    try
                    {
                        // The parameterless store getter is used here, so the location store must
                        // already have been created by GetPathLocationsStore(string).
                        var collection = CollectionDataFactory.Read(reader, argDocumentData, GetPathLocationsStore(), GetSelection, allLinks, GetCollectionCountData, GetEntityName, countCache);

                        if (argAbort.IsCancellationRequested)
                            return DbResult.Cancelled;

                        if (collection != null)
                            result.Add(collection);
                    }
                    catch (Exception ex)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.DataLayer, "Error while loading a collection from database Exception: " + ex.Message + ", " + ex.StackTrace);
                    }
                }
            }

            return DbResult.Success;
        }

        /// <summary>
        /// Reads the collection rows of one document on a disposable clone of the select command,
        /// and the caller owns the returned reader.
        /// </summary>
        private SQLiteDataReader GetCollections(long documentPK)
        {
            using (var dbCommand = (SQLiteCommand)mSelectCollections.Clone())
            {
                dbCommand.Parameters["ZDOCUMENT"].Value = documentPK;

                return dbCommand.CO_ExecuteReader();
            }
        }

        #endregion collections
    }
}
