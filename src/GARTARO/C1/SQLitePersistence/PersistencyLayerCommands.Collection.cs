/*
 * Writes collection records into an SQLite store, updates them, deletes them along with their
 * links, repoints a folder collection's location and counts the items a collection shows. Insert
 * and update both take the collection's persistency data and copy its fields into named command
 * parameters. Each location field that is set is passed through ProcessLocation, and the document
 * column comes from GetCollectionDocumentPK. After the row is written, both methods write the
 * selected-variant rows through InsertSelection and clear IsDirty. Insert reuses one shared
 * prepared command under a lock, while the other methods clone a template command per call so
 * parameter values never pass between callers.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using GARTARO.C1.ImageCoreWrapper;
using GARTARO.C1.Core;
using GARTARO.C1.Core.Interfaces;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.Files;
using GARTARO.C1.Core.ModelEntities.Internals.Collections;
using GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors;
using GARTARO.C1.Core.ModelEntities.Persistency;

using GARTARO.C1.Framework;

using GARTARO.C1.ModelEntities.Path;
namespace GARTARO.C1.SQLitePersistence {

    #region PersistencyLayerCommands

    public partial class PersistencyLayerCommands {

        #region Collection

        /// <summary>
        /// Adds one collection row and assigns the returned key to the collection's DatabaseID. The
        /// collection must implement IPersistencyCollection or an ArgumentException is thrown. If
        /// no key comes back, the method logs, returns RecoverableFailure and writes no selections.
        /// In that case IsDirty is left unchanged.
        /// </summary>
        public DbResult InsertCollection(ICollection c, long collectionEntity, IPersistentDocument argDocument) {

            IPersistencyCollection pc = c as IPersistencyCollection;
            if (pc == null) {
                throw new ArgumentException("The collection is not the expected type of argument");
            }

            IPersistencyCollectionData spd = pc.GetCollectionPersistencyData();

            long? newPK;
            // The shared command's parameters are filled and executed inside one lock, so two
            // concurrent inserts cannot mix their values. Clearing first ensures nothing from the
            // previous insert stays in a parameter.
            lock (mInsertCollection) {
                ClearAllParameterValues(mInsertCollection);
                mInsertCollection.Parameters["Z_ENT"].Value = collectionEntity;
                mInsertCollection.Parameters["ZUUID"].Value = spd.UUID;
                // A missing creation date falls back to the current time before conversion, so the
                // column is never NULL on insert.
                mInsertCollection.Parameters["ZDATECREATED"].Value = SQLObjectConverter.Date2Single(spd.DateCreated ?? DateTime.Now);
                mInsertCollection.Parameters["ZNAME"].Value = spd.CollectionName;
                mInsertCollection.Parameters["ZCOLLECTIONINDEX"].Value = spd.Index;
                // A location that is not set is stored as NULL. Otherwise the value comes from
                // ProcessLocation, and the same pattern is repeated for the four destination
                // locations below.
                if (spd.FolderLocationData == null) {
                    mInsertCollection.Parameters["ZFOLDERLOCATION"].Value = null;
                }
                else {
                    mInsertCollection.Parameters["ZFOLDERLOCATION"].Value = ProcessLocation(spd.FolderLocationData);
                }
                mInsertCollection.Parameters["ZSERVEDBYCAPTUREPILOT"].Value = spd.IsServedCollection;
                mInsertCollection.Parameters["ZCOLLAPSED"].Value = spd.Collapsed;
                mInsertCollection.Parameters["ZSEARCHCRITERIA"].Value = spd.SearchString;
                mInsertCollection.Parameters["ZFILTERCRITERIA"].Value = spd.FilterCriteria;
                mInsertCollection.Parameters["ZSMARTCRITERIA"].Value = spd.SmartCriteria;
                mInsertCollection.Parameters["ZCAPTURECOLLECTION"].Value = spd.CaptureCollectionPK;
                mInsertCollection.Parameters["ZCAPTURECOUNTER"].Value = spd.CaptureCounter;
                mInsertCollection.Parameters["ZPARENT"].Value = spd.ParentCollectionPK;
                mInsertCollection.Parameters["ZSELECTIONATTRIBUTES"].Value = spd.SelectionAttributes;
                mInsertCollection.Parameters["ZTRASHCOLLECTION"].Value = spd.TrashCollectionPK;
                mInsertCollection.Parameters["ZSELECTEDINDOCUMENT"].Value = spd.SelectedInDocumentPK;
                mInsertCollection.Parameters["ZPROJECT"].Value = spd.ProjectPK;
                mInsertCollection.Parameters["ZPROCESSCOLLECTION"].Value = spd.ProcessCollectionPK;
                mInsertCollection.Parameters["ZMOVETOCOLLECTION"].Value = spd.SelectsCollectionPK;
                mInsertCollection.Parameters["ZSELECTEDRECIPENAME"].Value = spd.SelectedRecipeName;
                mInsertCollection.Parameters["ZOUTPUTCOUNTERINCREMENT"].Value = spd.OutputCounterIncrement;
                mInsertCollection.Parameters["ZOUTPUTCOUNTER"].Value = spd.OutputCounter;
                mInsertCollection.Parameters["ZIMPORTCOUNTERINCREMENT"].Value = spd.ImportCounterIncrement;
                mInsertCollection.Parameters["ZIMPORTCOUNTER"].Value = spd.ImportCounter;
                mInsertCollection.Parameters["ZCAPTURENAMINGTOKENBASEDFORMAT"].Value = spd.CaptureNamingTokenBasedFormat;
                mInsertCollection.Parameters["ZCAPTURENAMINGNAME"].Value = spd.CaptureNamingName;
                mInsertCollection.Parameters["ZCAPTURECOUNTERINCREMENT"].Value = spd.CaptureCounterIncrement;
                mInsertCollection.Parameters["ZCOLLECTIONSEARCHSTATS"].Value = spd.SearchStats;
                if (spd.OutputLocationData == null) {
                    mInsertCollection.Parameters["ZPROCESSDESTINATIONLOCATION"].Value = null;
                }
                else {
                    mInsertCollection.Parameters["ZPROCESSDESTINATIONLOCATION"].Value = ProcessLocation(spd.OutputLocationData);
                }
                if (spd.CaptureLocationData == null) {
                    mInsertCollection.Parameters["ZCAPTUREDESTINATIONLOCATION"].Value = null;
                }
                else {
                    mInsertCollection.Parameters["ZCAPTUREDESTINATIONLOCATION"].Value = ProcessLocation(spd.CaptureLocationData);
                }
                if (spd.SelectsLocationData == null) {
                    mInsertCollection.Parameters["ZSELECTSDESTINATIONLOCATION"].Value = null;
                }
                else {
                    mInsertCollection.Parameters["ZSELECTSDESTINATIONLOCATION"].Value = ProcessLocation(spd.SelectsLocationData);
                }
                if (spd.TrashLocationData == null) {
                    mInsertCollection.Parameters["ZTRASHDESTINATIONLOCATION"].Value = null;
                }
                else {
                    mInsertCollection.Parameters["ZTRASHDESTINATIONLOCATION"].Value = ProcessLocation(spd.TrashLocationData);
                }
                // Yields -1, NULL or 1 depending on how the collection relates to the session
                // document; see GetCollectionDocumentPK.
                mInsertCollection.Parameters["ZDOCUMENT"].Value = GetCollectionDocumentPK(c, argDocument);
                mInsertCollection.Parameters["ZSORTORDER"].Value = SortOrderParser.SortOrderToString(spd.SortOrder, spd.SortAscending);
                // A new row never carries primary or compare variants; only UpdateCollection
                // writes these two columns.
                mInsertCollection.Parameters["ZPRIMARYVARIANT"].Value = null;
                mInsertCollection.Parameters["ZCOMPAREVARIANT"].Value = null;
                mInsertCollection.Parameters["ZCAPTURECOLLECTIONOPTIONS"].Value = spd.CaptureCollectionOptions;
                mInsertCollection.Parameters["ZPROCESSCOLLECTIONOPTIONS"].Value = spd.ProcessCollectionOptions;
                mInsertCollection.Parameters["ZALLIMAGESCOLLECTION"].Value = spd.AllImagesCollectionPK;
                mInsertCollection.Parameters["ZLASTCAPTURESCOLLECTION"].Value = spd.RecentCapturesCollectionPK;
                mInsertCollection.Parameters["ZLASTIMPORTSCOLLECTION"].Value = spd.RecentImportsCollectionPK;
                // Unlike the creation date, an unset content-modified date has no fallback and
                // stays NULL.
                mInsertCollection.Parameters["ZCONTENTMODIFIEDDATE"].Value = spd.ContentModifiedDate.HasValue ? SQLObjectConverter.Date2Single(spd.ContentModifiedDate.Value) : null;
                mInsertCollection.Parameters["ZLASTCAPTUREDIMAGE"].Value = spd.LastCaptureImagePk;
                // Execution also locks the connection object, serializing it with any other code
                // that locks the same connection. The scalar result is read as the new row key,
                // and null means none was returned.
                lock(mInsertCollection.Connection){
                    newPK = (long?)mInsertCollection.CO_ExecuteScalar(this);
                }
                
            }
            if (newPK == null) {
                Log.LogLineAndDebugFail("Error: InsertCollection failed - newPK is null");
                return DbResult.RecoverableFailure;
            }
            // The key is stored before the selection rows are inserted for the same collection
            // object.
            pc.DatabaseID = (long)newPK;


            // A null id list writes no selection rows. Each id, duplicates included, produces one
            // InsertSelection call.
            if (spd.SelectedVariantsIds != null) {
                foreach (long variantPK in spd.SelectedVariantsIds) {
                    this.InsertSelection(c, variantPK);
                }
            }
            // Reached only when the row was inserted, so a failed insert leaves the collection
            // marked dirty.
            c.IsDirty = false;
            return DbResult.Success;
        }

        /// <summary>
        /// Rewrites an existing row, identified by the collection's DatabaseID, with the current
        /// persistency data. It works on a disposable clone of the update template so the shared
        /// command's parameters are never changed. The collection must implement
        /// IPersistencyCollection, and the cast below also requires ISimpleCollection, which throws
        /// InvalidCastException otherwise.
        /// </summary>
        public DbResult UpdateCollection(IPersistentDocument document, ICollection c, string databasePath) {
            using (SQLiteCommand tmpCommand = (SQLiteCommand)mUpdateCollection.Clone()) {
                IPersistencyCollection pc = c as IPersistencyCollection;
                if (pc == null) {
                    throw new ArgumentException("The collection is not the expected type of argument");
                }

                IPersistencyCollectionData spd = pc.GetCollectionPersistencyData();

                // Both variant keys are resolved once because they are used as parameters and
                // copied back into the collection after the write.
                long? tmpPrimaryVariantPK = GetVariantDbIdOrNull(((ISimpleCollection)c).PrimaryVariant);
                long? tmpCompareVariantPK = GetVariantDbIdOrNull(c.CompareVariant);

                tmpCommand.Parameters["ZCOLLECTIONINDEX"].Value = spd.Index;
                // A missing modification date falls back to the current time.
                tmpCommand.Parameters["ZDATEMODIFIED"].Value = SQLObjectConverter.Date2Single(spd.DateModified ?? DateTime.Now);
                tmpCommand.Parameters["ZSORTORDER"].Value = SortOrderParser.SortOrderToString(spd.SortOrder, spd.SortAscending);
                tmpCommand.Parameters["ZPRIMARYVARIANT"].Value = tmpPrimaryVariantPK;
                tmpCommand.Parameters["ZCOMPAREVARIANT"].Value = tmpCompareVariantPK;
                tmpCommand.Parameters["ZDOCUMENT"].Value = GetCollectionDocumentPK(c, document);
                tmpCommand.Parameters["ZNAME"].Value = spd.CollectionName;
                tmpCommand.Parameters["ZSEARCHCRITERIA"].Value = spd.SearchString;
                tmpCommand.Parameters["ZSMARTCRITERIA"].Value = spd.SmartCriteria;
                tmpCommand.Parameters["ZSERVEDBYCAPTUREPILOT"].Value = spd.IsServedCollection;
                // The WHERE key. A collection never inserted would carry a DatabaseID that matches
                // no row.
                tmpCommand.Parameters["Z_PK"].Value = spd.DatabaseID;
                tmpCommand.Parameters["ZUUID"].Value = spd.UUID;
                tmpCommand.Parameters["ZCOLLAPSED"].Value = spd.Collapsed;
                tmpCommand.Parameters["ZFILTERCRITERIA"].Value = spd.FilterCriteria;
                tmpCommand.Parameters["ZCAPTURECOLLECTION"].Value = spd.CaptureCollectionPK;
                tmpCommand.Parameters["ZCAPTURECOUNTER"].Value = spd.CaptureCounter;
                tmpCommand.Parameters["ZPARENT"].Value = spd.ParentCollectionPK;
                tmpCommand.Parameters["ZSELECTIONATTRIBUTES"].Value = spd.SelectionAttributes;
                tmpCommand.Parameters["ZTRASHCOLLECTION"].Value = spd.TrashCollectionPK;
                tmpCommand.Parameters["ZSELECTEDINDOCUMENT"].Value = spd.SelectedInDocumentPK;
                tmpCommand.Parameters["ZPROJECT"].Value = spd.ProjectPK;
                tmpCommand.Parameters["ZPROCESSCOLLECTION"].Value = spd.ProcessCollectionPK;
                tmpCommand.Parameters["ZMOVETOCOLLECTION"].Value = spd.SelectsCollectionPK;
                tmpCommand.Parameters["ZSELECTEDRECIPENAME"].Value = spd.SelectedRecipeName;
                tmpCommand.Parameters["ZOUTPUTCOUNTERINCREMENT"].Value = spd.OutputCounterIncrement;
                tmpCommand.Parameters["ZOUTPUTCOUNTER"].Value = spd.OutputCounter;
                tmpCommand.Parameters["ZIMPORTCOUNTERINCREMENT"].Value = spd.ImportCounterIncrement;
                tmpCommand.Parameters["ZIMPORTCOUNTER"].Value = spd.ImportCounter;
                tmpCommand.Parameters["ZCAPTURENAMINGTOKENBASEDFORMAT"].Value = spd.CaptureNamingTokenBasedFormat;
                tmpCommand.Parameters["ZCAPTURENAMINGNAME"].Value = spd.CaptureNamingName;
                tmpCommand.Parameters["ZCAPTURECOUNTERINCREMENT"].Value = spd.CaptureCounterIncrement;
                tmpCommand.Parameters["ZCOLLECTIONSEARCHSTATS"].Value = spd.SearchStats;
                if (spd.OutputLocationData == null) {
                    tmpCommand.Parameters["ZPROCESSDESTINATIONLOCATION"].Value = null;
                }
                else {
                    tmpCommand.Parameters["ZPROCESSDESTINATIONLOCATION"].Value = ProcessLocation(spd.OutputLocationData);
                }
                if (spd.CaptureLocationData == null) {
                    tmpCommand.Parameters["ZCAPTUREDESTINATIONLOCATION"].Value = null;
                }
                else {
                    tmpCommand.Parameters["ZCAPTUREDESTINATIONLOCATION"].Value = ProcessLocation(spd.CaptureLocationData);
                }
                if (spd.SelectsLocationData == null) {
                    tmpCommand.Parameters["ZSELECTSDESTINATIONLOCATION"].Value = null;
                }
                else {
                    tmpCommand.Parameters["ZSELECTSDESTINATIONLOCATION"].Value = ProcessLocation(spd.SelectsLocationData);
                }
                if (spd.TrashLocationData == null) {
                    tmpCommand.Parameters["ZTRASHDESTINATIONLOCATION"].Value = null;
                }
                else {
                    tmpCommand.Parameters["ZTRASHDESTINATIONLOCATION"].Value = ProcessLocation(spd.TrashLocationData);
                }
                tmpCommand.Parameters["ZCAPTURECOLLECTIONOPTIONS"].Value = spd.CaptureCollectionOptions;
                tmpCommand.Parameters["ZPROCESSCOLLECTIONOPTIONS"].Value = spd.ProcessCollectionOptions;
                tmpCommand.Parameters["ZALLIMAGESCOLLECTION"].Value = spd.AllImagesCollectionPK;
                tmpCommand.Parameters["ZLASTCAPTURESCOLLECTION"].Value = spd.RecentCapturesCollectionPK;
                tmpCommand.Parameters["ZLASTIMPORTSCOLLECTION"].Value = spd.RecentImportsCollectionPK;
                tmpCommand.Parameters["ZCONTENTMODIFIEDDATE"].Value = spd.ContentModifiedDate.HasValue ? SQLObjectConverter.Date2Single(spd.ContentModifiedDate.Value) : null;
                tmpCommand.Parameters["ZLASTCAPTUREDIMAGE"].Value = spd.LastCaptureImagePk;
                // For a folder collection with a location, the stored location record is also
                // updated with the collection's cross-platform path. This happens before the
                // command runs, after the location parameter has been taken from ProcessLocation.
                if (spd.FolderLocationData == null) {
                    tmpCommand.Parameters["ZFOLDERLOCATION"].Value = null;
                }
                else {
                    tmpCommand.Parameters["ZFOLDERLOCATION"].Value = ProcessLocation(spd.FolderLocationData);
                    IFolderCollection tmpFolderCollection = c as IFolderCollection;
                    if (tmpFolderCollection != null) {
                        UpdateLocation(spd.FolderLocationData, tmpFolderCollection.ToCrossPlatformPath());
                    }
                }
                // This column is written only on update; InsertCollection does not set it.
                tmpCommand.Parameters["ZADDEDBYUSER"].Value = spd.AddedByUser;
                tmpCommand.CO_ExecuteNonQuery(this);

                // Mirrors what was written back into the collection, using -1 when there is no
                // primary or compare variant.
                pc.PrimaryVariantDatabaseID = tmpPrimaryVariantPK ?? -1L;
                pc.CompareVariantDatabaseID = tmpCompareVariantPK ?? -1L;

                // Selections are replaced wholesale: all existing rows for the collection are
                // deleted, then one row is inserted per id. With a null list the collection ends
                // with no selection rows.
                this.DeleteSelection(c);
                if (spd.SelectedVariantsIds != null) {
                    foreach (long variantPK in spd.SelectedVariantsIds) {
                        this.InsertSelection(c, variantPK);
                    }
                }
                c.IsDirty = false;
                return DbResult.Success;
            }
        }

        /// <summary>
        /// Chooses the ZDOCUMENT column value. Returns -1 for a collection in the session's recent
        /// collections and null for any of the session's four folder collections, matched by
        /// reference. Returns 1L for everything else, including every collection whose document is
        /// not an IPersistentSession. For example, the session's trash folder collection yields
        /// null, but a separate instance equal to it would yield 1L.
        /// </summary>
        private static object GetCollectionDocumentPK(ICollection argCollection, IPersistentDocument argDocument) {
            if (argDocument is IPersistentSession) {
                IPersistentSession tmpPersSession = argDocument as IPersistentSession;
                // The recent check runs first, so a collection that is both recent and a folder
                // collection gets -1.
                if (tmpPersSession.RecentCollections.Contains(argCollection)) {
                    return -1;
                }
                if (ReferenceEquals(argCollection, tmpPersSession.SelectsFolderCollection)
                    || ReferenceEquals(argCollection, tmpPersSession.OutputFolderCollection)
                    || ReferenceEquals(argCollection, tmpPersSession.CaptureFolderCollection)
                    || ReferenceEquals(argCollection, tmpPersSession.TrashFolderCollection)) {
                    return null;
                }
            }
            return 1L;
        }

        /// <summary>
        /// Runs the shared cache-collections query without cloning and returns every Z_PK in reader
        /// order. A value GetInt cannot read is added as -1 rather than skipped. An empty result
        /// gives an empty list.
        /// </summary>
        public List<long> GetCacheCollections() {
            List<long> allCollections = new List<long>();
            using (SQLiteDataReader tmpReader = mSelectCacheCollections.CO_ExecuteReader()) {
                while (tmpReader.Read()) {
                    long tmpCollectionPK = SQLObjectConverter.GetInt(tmpReader["Z_PK"], -1);
                    allCollections.Add(tmpCollectionPK);
                }
            }
            return allCollections;
        }

        /// <summary>
        /// Deletes the variant links and image links before the row itself. It always returns
        /// Success, so any failure can surface only as an exception from the helpers.
        /// </summary>
        public DbResult DeleteCollection(long argCollectionId) {
            this.DeleteVariantCollectionLinks(argCollectionId);
            this.DeleteImageCollectionLinks(argCollectionId);
            this.DeleteCollectionRow(argCollectionId);

            return DbResult.Success;
        }



        /// <summary>
        /// Uses a clone of the delete template so the shared command's Z_PK parameter is never
        /// changed.
        /// </summary>
        private void DeleteCollectionRow(long argCollectionId) {
            using (SQLiteCommand tmpCommand = (SQLiteCommand)mDeleteCollection.Clone()) {
                tmpCommand.Parameters["Z_PK"].Value = argCollectionId;
                tmpCommand.CO_ExecuteNonQuery(this);
            }
        }

        /// <summary>
        /// Gets the content ids of every folder collection.
        /// </summary>
        private SQLiteDataReader GetAllFolderCollectionContentIds() {
            // The caller receives the open reader and is responsible for disposing it.
            using (SQLiteCommand tmpCountFolderCollection = (SQLiteCommand)this.m_selectAllFolderCollectionContentIds.Clone()) {
                return tmpCountFolderCollection.CO_ExecuteReader();
            }
        }

        /// <summary>
        /// Gets the counts of every folder collection.
        /// </summary>
        private SQLiteDataReader GetAllFolderCollectionCounts() {
            // The caller receives the open reader and is responsible for disposing it.
            using (SQLiteCommand tmpCountFolderCollection = (SQLiteCommand)this.m_selectAllFolderCollectionCounts.Clone()) {
                return tmpCountFolderCollection.CO_ExecuteReader();
            }
        }
        /// <summary>
        /// Sets the folder location of a given folder collection to the location of a new path.
        /// </summary>
        /// <param name="argCollection">Collection at the location to change</param>
        /// <param name="argOldFileSystemPath">Old path of the folder collection</param>
        /// <param name="argOldLocationPK">Location PK of the old path</param>
        /// <param name="argNewFileSystemPath">New path of the folder collection</param>
        /// <param name="argNewLocationPK">Location PK of the new path</param>
        public void RenameCollectionFolderPath(IFolderCollection argCollection, string argOldFileSystemPath, out long? argOldLocationPK, string argNewFileSystemPath, out long? argNewLocationPK) {
            // Both location keys are looked up before any check, so the out values are set even on
            // the early returns below.
            CrossPlatformPath tmpNewPath = new CrossPlatformPath(argNewFileSystemPath, false);
            argNewLocationPK = this.GetLocationPK(tmpNewPath);

            CrossPlatformPath tmpOldPath = new CrossPlatformPath(argOldFileSystemPath, false);
            argOldLocationPK = this.GetLocationPK(tmpOldPath);

            IPersistencyCollection tmpIPersistencyCollection = argCollection as IPersistencyCollection;
            if (tmpIPersistencyCollection == null) {
                Log.LogLine(Log.TraceLevel.Tier0, Log.TraceTag.PersFoldrTags, String.Format("Tried to persist the name of a non persistable collection when renaming from {0} to {1}", argOldFileSystemPath, argNewFileSystemPath));
                return;
            }

            // A negative DatabaseID means the collection has no row yet, so there is nothing to
            // update.
            if (tmpIPersistencyCollection.DatabaseID < 0) {
                Log.LogLine(Log.TraceLevel.Tier0, Log.TraceTag.PersFoldrTags, String.Format("Tried to persist the name of a persistable collection which is not in the DB  when renaming from {0} to {1}", argOldFileSystemPath, argNewFileSystemPath));
                return;
            }

            using (SQLiteCommand tmpCommand = (SQLiteCommand)this.mRenameCollectionFolderPath.Clone()) {
                // For dynamic paths, the new path is made relative to the document's folder when
                // possible.
                if (argCollection.PathType == PathType.Dynamic) {
                    tmpNewPath.MakeRelativeIfPossible(argCollection.Document.FolderPath);
                }
                // The column receives the key looked up for the new path at the start of the
                // method.
                tmpCommand.Parameters["ZFOLDERLOCATION"].Value = argNewLocationPK;
                tmpCommand.Parameters["Z_PK"].Value = tmpIPersistencyCollection.DatabaseID;
                tmpCommand.CO_ExecuteNonQuery(this);
            }
        }


        /// <summary>
        /// Fills argCountData with image and variant counts using a query chosen by
        /// argCollectionType. The choice uses exact Type equality, so a concrete class type falls
        /// through to the link-based default even when it implements one of the listed interfaces.
        /// If the query returns no row, argCountData is left untouched and Success is still
        /// returned. Unreadable counts are stored as -1.
        /// </summary>
        private DbResult GetCollectionCountData(DatabaseCollectionData argData, SQLiteDataReader argCollectionReader, Type argCollectionType, ICollectionCountData argCountData) {
            if (argCountData == null) {
                throw new ArgumentNullException("argCountData");
            }
            // This rejects any type that is not an ICollection, before a query is chosen.
            if (!typeof(ICollection).IsAssignableFrom(argCollectionType)) {
                throw new ArgumentException("argCollectionType has to be a collection: argCollectionType : " + argCollectionType.ToString());
            }
            SQLiteCommand tmpCountItemsCommand = null;

            if (argCollectionType == typeof(ICatalogAllImagesCollection)) {
                tmpCountItemsCommand = (SQLiteCommand)this.m_countCatalogAllImagesCollectionItems.Clone();
            }
            else if (argCollectionType == typeof(ISmartCollection)) {
                tmpCountItemsCommand = (SQLiteCommand)mCountItemsInCollectionsForProject.Clone();
                // Project keys of 1 or less are replaced by 1. For example, 0 becomes 1 and 5
                // stays 5.
                tmpCountItemsCommand.Parameters["ZPROJECT"].Value = (argData.ProjectPK > 1 ? argData.ProjectPK : 1);
            }
            else if (argCollectionType == typeof(ICatalogReferenceFolderCollection)) {
                tmpCountItemsCommand = (SQLiteCommand)m_countCatalogFolderCollectionItems.Clone();
                // A reference folder collection is counted by its image location, so without a
                // location there is nothing to count and the method returns RecoverableFailure.
                if (argData.FolderLocationData != null) {
                    tmpCountItemsCommand.Parameters["ZIMAGELOCATION"].Value = argData.FolderLocationData.DatabaseId;
                }
                else {
                    return DbResult.RecoverableFailure;
                }
            }
            else if (argCollectionType == typeof(ICatalogInternalsFolderCollection)) {
                tmpCountItemsCommand = (SQLiteCommand)this.m_countInCatalogCollectionItems.Clone();
            }
            else if (argCollectionType == typeof(ITrashCollection)) {
                tmpCountItemsCommand = (SQLiteCommand)this.m_countCatalogTrashCollectionItems.Clone();
            }
            else {
                // The default counts through image-in-collection links filtered by the
                // collection's own DatabaseID.
                tmpCountItemsCommand = (SQLiteCommand)mCountItemsForCollectionsThatUseImageInCollectionLinks.Clone();
                tmpCountItemsCommand.Parameters["ZCOLLECTION"].Value = argData.DatabaseID;
            }

            // Whichever clone was chosen is disposed here after the single count row has been
            // read.
            using (tmpCountItemsCommand) {

                using (SQLiteDataReader tmpCountReader = tmpCountItemsCommand.CO_ExecuteReader()) {
                    if (tmpCountReader.Read()) {
                        argCountData.ImageCount = SQLObjectConverter.GetInt(tmpCountReader["ImageCount"], -1);
                        argCountData.VariantCount = SQLObjectConverter.GetInt(tmpCountReader["VariantCount"], -1);
                    }
                }
            }

            return DbResult.Success;
        }
        #endregion

    }

    #endregion
}
