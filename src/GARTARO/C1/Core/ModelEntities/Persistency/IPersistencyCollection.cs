/*
 * Defines how a program's collection and the layer exchange data. The layer reads the collection's
 * row through IPersistencyCollectionData and passes IDs back through the setters of
 * IPersistencyCollection. DatabaseCollectionData implements the read view and the count view with
 * settable properties. The same class therefore carries a collection's fields into an insert or
 * update. It also carries a loaded row back out, with its selection, variant links, image IDs and
 * counts. IDs that are not known yet stay at -1.
 */
using System;
using System.Collections.Generic;
using GARTARO.C1.ImageCoreWrapper;

namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// A collection that this layer can store: its row data, and the ids the layer gives back.
    /// </summary>
    public interface IPersistencyCollection
    {
        /// <summary>
        /// Settable so a row ID can be handed back; in DatabaseCollectionData it is -1 until one is
        /// set.
        /// </summary>
        long DatabaseID { get; set; }

        /// <summary>
        /// Write-only, like CompareVariantDatabaseID: the collection receives variant IDs but does
        /// not report them through this interface.
        /// </summary>
        long PrimaryVariantDatabaseID { set; }

        long CompareVariantDatabaseID { set; }

        /// <summary>
        /// The example Collection returns its own Data object here, not a copy.
        /// </summary>
        IPersistencyCollectionData GetCollectionPersistencyData();
    }

    /// <summary>
    /// What a collection keeps in its ZCOLLECTION row. PKs are null for none.
    /// </summary>
    public interface IPersistencyCollectionData
    {
        long DatabaseID { get; }
        string UUID { get; }
        string CollectionName { get; }
        long Index { get; }
        DateTime? DateCreated { get; }
        DateTime? DateModified { get; }
        DateTime? ContentModifiedDate { get; }
        bool IsServedCollection { get; }
        bool Collapsed { get; }
        bool AddedByUser { get; }
        string SearchString { get; }
        string FilterCriteria { get; }
        string SmartCriteria { get; }
        string SearchStats { get; }
        string SelectionAttributes { get; }
        /// <summary>
        /// Kept apart from SortAscending here; loading fills both from one ZSORTORDER text, so
        /// "Rating DESC" gives Rating and false.
        /// </summary>
        SortOrder SortOrder { get; }
        bool SortAscending { get; }
        string SelectedRecipeName { get; }
        string CaptureNamingName { get; }
        string CaptureNamingTokenBasedFormat { get; }
        long CaptureCounter { get; }
        long CaptureCounterIncrement { get; }
        long OutputCounter { get; }
        long OutputCounterIncrement { get; }
        long ImportCounter { get; }
        long ImportCounterIncrement { get; }
        long CaptureCollectionOptions { get; }
        long ProcessCollectionOptions { get; }
        long? ParentCollectionPK { get; }
        long? ProjectPK { get; }
        long? CaptureCollectionPK { get; }
        long? ProcessCollectionPK { get; }
        long? SelectsCollectionPK { get; }
        long? TrashCollectionPK { get; }
        long? SelectedInDocumentPK { get; }
        long? AllImagesCollectionPK { get; }
        long? RecentCapturesCollectionPK { get; }
        long? RecentImportsCollectionPK { get; }
        long? LastCaptureImagePk { get; }
        /// <summary>
        /// Loading leaves each location null when its column is null; a non-null location carries
        /// its own PK.
        /// </summary>
        ILocationIdentificationData FolderLocationData { get; }
        ILocationIdentificationData OutputLocationData { get; }
        ILocationIdentificationData CaptureLocationData { get; }
        ILocationIdentificationData SelectsLocationData { get; }
        ILocationIdentificationData TrashLocationData { get; }
        /// <summary>
        /// A List, so callers can add and remove IDs through this read-only property, as the
        /// example program does.
        /// </summary>
        List<long> SelectedVariantsIds { get; }
    }

    /// <summary>
    /// Settable counts, so loading can fill them either from the folder count cache or from a count
    /// callback.
    /// </summary>
    public interface ICollectionCountData
    {
        long ImageCount { get; set; }

        long VariantCount { get; set; }
    }

    /// <summary>
    /// A collection as the database holds it: handed in by the program's collections, given back by loading.
    /// </summary>
    public class DatabaseCollectionData : IPersistencyCollectionData, ICollectionCountData
    {
        /// <summary>
        /// -1 means the collection has no row yet.
        /// </summary>
        public long DatabaseID { get; set; } = -1L;
        /// <summary>
        /// Filled only by loading, from the row's Z_ENT through an entity-name lookup; the
        /// IPersistencyCollectionData view does not expose it.
        /// </summary>
        public string EntityName { get; set; }
        public string UUID { get; set; }
        public string CollectionName { get; set; }
        public long Index { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public DateTime? ContentModifiedDate { get; set; }
        public bool IsServedCollection { get; set; }
        public bool Collapsed { get; set; }
        public bool AddedByUser { get; set; }
        public string SearchString { get; set; }
        public string FilterCriteria { get; set; }
        public string SmartCriteria { get; set; }
        public string SearchStats { get; set; }
        public string SelectionAttributes { get; set; }
        public SortOrder SortOrder { get; set; }
        public bool SortAscending { get; set; }
        public string SelectedRecipeName { get; set; }
        public string CaptureNamingName { get; set; }
        public string CaptureNamingTokenBasedFormat { get; set; }
        public long CaptureCounter { get; set; }
        public long CaptureCounterIncrement { get; set; }
        public long OutputCounter { get; set; }
        public long OutputCounterIncrement { get; set; }
        public long ImportCounter { get; set; }
        public long ImportCounterIncrement { get; set; }
        public long CaptureCollectionOptions { get; set; }
        public long ProcessCollectionOptions { get; set; }
        public long? ParentCollectionPK { get; set; }
        public long? ProjectPK { get; set; }
        public long? CaptureCollectionPK { get; set; }
        public long? ProcessCollectionPK { get; set; }
        public long? SelectsCollectionPK { get; set; }
        public long? TrashCollectionPK { get; set; }
        public long? SelectedInDocumentPK { get; set; }
        public long? AllImagesCollectionPK { get; set; }
        public long? RecentCapturesCollectionPK { get; set; }
        public long? RecentImportsCollectionPK { get; set; }
        public long? LastCaptureImagePk { get; set; }
        public ILocationIdentificationData FolderLocationData { get; set; }
        public ILocationIdentificationData OutputLocationData { get; set; }
        public ILocationIdentificationData CaptureLocationData { get; set; }
        public ILocationIdentificationData SelectsLocationData { get; set; }
        public ILocationIdentificationData TrashLocationData { get; set; }
        /// <summary>
        /// Starts empty rather than null, so callers can add IDs at once and loading appends its
        /// ZSELECTEDVARIANTS rows to it.
        /// </summary>
        public List<long> SelectedVariantsIds { get; set; } = new List<long>();
        /// <summary>
        /// -1 for no variant; loading also gives -1 when ZPRIMARYVARIANT or ZCOMPAREVARIANT is
        /// null.
        /// </summary>
        public long PrimaryVariantDatabaseID { get; set; } = -1L;
        public long CompareVariantDatabaseID { get; set; } = -1L;
        /// <summary>
        /// Stays empty unless loading finds links for this PK; in that case the dictionary's own
        /// list is assigned, so both share it.
        /// </summary>
        public List<IVariantInCollectionLinkDatabaseData> VariantLinks { get; set; } = new List<IVariantInCollectionLinkDatabaseData>();
        /// <summary>
        /// On load this becomes the cache's list for a cached collection, or a new empty list when
        /// the cache has no image IDs for it.
        /// </summary>
        public List<long> ImageIds { get; set; } = new List<long>();
        public long ImageCount { get; set; }
        public long VariantCount { get; set; }
    }
}
