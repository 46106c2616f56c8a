/*
 * Turns one ZCOLLECTION row into a DatabaseCollectionData in a single pass. Plain columns go
 * through SQLObjectConverter, collection references through GetPK, and location columns through
 * the path location store. Selected variants come from a per-collection reader that the caller
 * supplies, and variant links from a dictionary keyed by collection PK. Counts come from
 * FolderCollectionCountCache when it holds the collection, or else from the count callback. The
 * cache has to be filled through SetData and SetImageIds before rows are read; otherwise every
 * collection falls through to the callback.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.Internals.Collections;
using GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors;
using GARTARO.C1.Core.ModelEntities.Persistency;
using GARTARO.C1.ImageCoreWrapper;
using GARTARO.C1.ModelEntities.FeatureSpecific;

namespace GARTARO.C1.SQLitePersistence
{
    /// <summary>
    /// Reads a ZCOLLECTION row back into a <see cref="DatabaseCollectionData"/>, with its selection, variant links and counts.
    /// </summary>
    public static class CollectionDataFactory
    {
        /// <summary>
        /// Reads only the row the reader is on; the caller advances it. The reader returned by
        /// getSelection is disposed here.
        /// </summary>
        public static DatabaseCollectionData Read(SQLiteDataReader reader, IPersistencyDocumentData documentData, DatabasePathLocationDataStore store,
            Func<long, SQLiteDataReader> getSelection, Dictionary<long, List<IVariantInCollectionLinkDatabaseData>> links,
            Func<DatabaseCollectionData, SQLiteDataReader, Type, ICollectionCountData, DbResult> getCountData, Func<long, string> getEntityName,
            FolderCollectionCountCache countCache)
        {
            // A missing PK or entity becomes -1, missing counters and options 0, missing text and
            // dates null, and missing flags false.
            var data = new DatabaseCollectionData
            {
                DatabaseID = SQLObjectConverter.GetInt(reader["Z_PK"], -1L),
                EntityName = getEntityName(SQLObjectConverter.GetInt(reader["Z_ENT"], -1L)),
                UUID = SQLObjectConverter.GetString(reader["ZUUID"]),
                CollectionName = SQLObjectConverter.GetString(reader["ZNAME"]),
                Index = SQLObjectConverter.GetInt(reader["ZCOLLECTIONINDEX"], 0L),
                DateCreated = SQLObjectConverter.Single2Date(reader["ZDATECREATED"]),
                DateModified = SQLObjectConverter.Single2Date(reader["ZDATEMODIFIED"]),
                ContentModifiedDate = SQLObjectConverter.Single2Date(reader["ZCONTENTMODIFIEDDATE"]),
                IsServedCollection = SQLObjectConverter.GetBool(reader["ZSERVEDBYCAPTUREPILOT"]),
                Collapsed = SQLObjectConverter.GetBool(reader["ZCOLLAPSED"]),
                AddedByUser = SQLObjectConverter.GetBool(reader["ZADDEDBYUSER"]),
                SearchString = SQLObjectConverter.GetString(reader["ZSEARCHCRITERIA"]),
                FilterCriteria = SQLObjectConverter.GetString(reader["ZFILTERCRITERIA"]),
                SmartCriteria = SQLObjectConverter.GetString(reader["ZSMARTCRITERIA"]),
                SearchStats = SQLObjectConverter.GetString(reader["ZCOLLECTIONSEARCHSTATS"]),
                SelectionAttributes = SQLObjectConverter.GetString(reader["ZSELECTIONATTRIBUTES"]),
                SelectedRecipeName = SQLObjectConverter.GetString(reader["ZSELECTEDRECIPENAME"]),
                CaptureNamingName = SQLObjectConverter.GetString(reader["ZCAPTURENAMINGNAME"]),
                CaptureNamingTokenBasedFormat = SQLObjectConverter.GetString(reader["ZCAPTURENAMINGTOKENBASEDFORMAT"]),
                CaptureCounter = SQLObjectConverter.GetInt(reader["ZCAPTURECOUNTER"], 0L),
                CaptureCounterIncrement = SQLObjectConverter.GetInt(reader["ZCAPTURECOUNTERINCREMENT"], 0L),
                OutputCounter = SQLObjectConverter.GetInt(reader["ZOUTPUTCOUNTER"], 0L),
                OutputCounterIncrement = SQLObjectConverter.GetInt(reader["ZOUTPUTCOUNTERINCREMENT"], 0L),
                ImportCounter = SQLObjectConverter.GetInt(reader["ZIMPORTCOUNTER"], 0L),
                ImportCounterIncrement = SQLObjectConverter.GetInt(reader["ZIMPORTCOUNTERINCREMENT"], 0L),
                CaptureCollectionOptions = SQLObjectConverter.GetInt(reader["ZCAPTURECOLLECTIONOPTIONS"], 0L),
                ProcessCollectionOptions = SQLObjectConverter.GetInt(reader["ZPROCESSCOLLECTIONOPTIONS"], 0L),
                ParentCollectionPK = GetPK(reader["ZPARENT"]),
                ProjectPK = GetPK(reader["ZPROJECT"]),
                CaptureCollectionPK = GetPK(reader["ZCAPTURECOLLECTION"]),
                ProcessCollectionPK = GetPK(reader["ZPROCESSCOLLECTION"]),
                SelectsCollectionPK = GetPK(reader["ZMOVETOCOLLECTION"]),
                TrashCollectionPK = GetPK(reader["ZTRASHCOLLECTION"]),
                SelectedInDocumentPK = GetPK(reader["ZSELECTEDINDOCUMENT"]),
                AllImagesCollectionPK = GetPK(reader["ZALLIMAGESCOLLECTION"]),
                RecentCapturesCollectionPK = GetPK(reader["ZLASTCAPTURESCOLLECTION"]),
                RecentImportsCollectionPK = GetPK(reader["ZLASTIMPORTSCOLLECTION"]),
                LastCaptureImagePk = GetPK(reader["ZLASTCAPTUREDIMAGE"]),
                PrimaryVariantDatabaseID = SQLObjectConverter.GetInt(reader["ZPRIMARYVARIANT"], -1L),
                CompareVariantDatabaseID = SQLObjectConverter.GetInt(reader["ZCOMPAREVARIANT"], -1L),
                FolderLocationData = GetLocation(reader["ZFOLDERLOCATION"], store),
                OutputLocationData = GetLocation(reader["ZPROCESSDESTINATIONLOCATION"], store),
                CaptureLocationData = GetLocation(reader["ZCAPTUREDESTINATIONLOCATION"], store),
                SelectsLocationData = GetLocation(reader["ZSELECTSDESTINATIONLOCATION"], store),
                TrashLocationData = GetLocation(reader["ZTRASHDESTINATIONLOCATION"], store)
            };
            // A null column parses as "", which gives Name, the enum default, ascending; an
            // unknown word such as "Foo ASC" also gives Name ascending.
            data.SortOrder = SortOrderParser.StringToSortOrder(SQLObjectConverter.GetString(reader["ZSORTORDER"]), out bool ascending);
            data.SortAscending = ascending;

            // The using block disposes the selection reader even if reading throws.
            using (var selection = getSelection(data.DatabaseID))
            {
                while (selection.Read())
                {
                    // A null selection value is added as -1, not skipped.
                    data.SelectedVariantsIds.Add(SQLObjectConverter.GetInt(selection["ZSELECTEDVARIANTS"], -1L));
                }
            }
            // Without an entry the collection keeps its empty VariantLinks list.
            if (links.TryGetValue(data.DatabaseID, out var collectionLinks))
            {
                data.VariantLinks = collectionLinks;
            }
            // Cached counts take precedence; the callback runs only for collections the cache
            // lacks, and data is passed both as the collection and as its count target.
            if (!countCache.TryGetCountData(data))
            {
                getCountData(data, reader, GetCollectionType(data.EntityName), data);
            }
            return data;
        }

        /// <summary>
        /// Unknown and null names map to ICollection, so an album or a folder collection is counted
        /// as a plain collection.
        /// </summary>
        private static Type GetCollectionType(string entityName)
        {
            switch (entityName)
            {
                case "SmartCollection": return typeof(ISmartCollection);
                case "CatalogAllImagesCollection": return typeof(ICatalogAllImagesCollection);
                case "CatalogReferenceFolderCollection": return typeof(ICatalogReferenceFolderCollection);
                case "CatalogInternalsFolderCollection": return typeof(ICatalogInternalsFolderCollection);
                case "TrashCollection": return typeof(ITrashCollection);
                default: return typeof(ICollection);
            }
        }

        /// <summary>
        /// Only DBNull gives null; a null reference goes to GetInt and comes back as -1.
        /// </summary>
        private static long? GetPK(object value)
        {
            return value is DBNull ? null : SQLObjectConverter.GetInt(value, -1L);
        }

        /// <summary>
        /// A null column gives no location at all, whereas an unknown PK gives a location with no
        /// path.
        /// </summary>
        private static ILocationIdentificationData GetLocation(object value, DatabasePathLocationDataStore store)
        {
            long? pk = GetPK(value);
            return pk == null ? null : new LocationIdentificationData(pk.Value, store.FromID(pk.Value)?.CrossPlatformPath);
        }
    }

    /// <summary>
    /// The image and variant counts, and the image PKs, of every collection with a folder location, read at once.
    /// </summary>
    public class FolderCollectionCountCache
    {
        /// <summary>
        /// Keyed by collection PK; if SetData meets the same PK twice, the later counts overwrite
        /// the earlier ones.
        /// </summary>
        private readonly Dictionary<long, (long ImageCount, long VariantCount)> mCounts = new Dictionary<long, (long, long)>();
        private readonly Dictionary<long, List<long>> mImageIds = new Dictionary<long, List<long>>();

        /// <summary>
        /// Consumes the reader to its end; rows need Z_PK, ImageCount and VariantCount, and a null
        /// count becomes 0.
        /// </summary>
        public void SetData(SQLiteDataReader reader)
        {
            while (reader.Read())
            {
                mCounts[SQLObjectConverter.GetInt(reader["Z_PK"], -1L)] = (SQLObjectConverter.GetInt(reader["ImageCount"], 0L), SQLObjectConverter.GetInt(reader["VariantCount"], 0L));
            }
        }

        /// <summary>
        /// One row per image; rows with the same Z_PK collect into one list in reader order, and a
        /// null ZIMAGE is stored as -1.
        /// </summary>
        public void SetImageIds(SQLiteDataReader reader)
        {
            while (reader.Read())
            {
                long collectionPK = SQLObjectConverter.GetInt(reader["Z_PK"], -1L);
                if (!mImageIds.TryGetValue(collectionPK, out var imageIds))
                {
                    mImageIds[collectionPK] = imageIds = new List<long>();
                }
                imageIds.Add(SQLObjectConverter.GetInt(reader["ZIMAGE"], -1L));
            }
        }

        /// <summary>Fills in the counts and image PKs of a collection that the cache holds.</summary>
        public bool TryGetCountData(DatabaseCollectionData data)
        {
            // Only mCounts decides a hit: image IDs alone do not make the cache hold a collection.
            if (!mCounts.TryGetValue(data.DatabaseID, out var counts))
            {
                return false;
            }
            data.ImageCount = counts.ImageCount;
            data.VariantCount = counts.VariantCount;
            // The cached list is assigned by reference, so two reads of the same collection share
            // one list.
            data.ImageIds = mImageIds.TryGetValue(data.DatabaseID, out var imageIds) ? imageIds : new List<long>();
            return true;
        }
    }
}
