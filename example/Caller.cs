/*
 * Implements the library's variant, collection and session interfaces with plain properties, so
 * the calling program can hand them to the persistence layer. Each Collection keeps its row fields
 * in one DatabaseCollectionData object, returns that same object to the layer, and forwards its
 * database ID and variant IDs into it. The subclasses add only marker interfaces or, for folders,
 * a path and a folder location built from it. Session carries both the session's properties and
 * the document row's fields, with one property serving both interfaces where their names meet.
 */
using System;
using System.Collections.Generic;
using GARTARO.C1.Core;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.FeatureSpecific;
using GARTARO.C1.Core.ModelEntities.Files;
using GARTARO.C1.Core.ModelEntities.Internals.Collections;
using GARTARO.C1.Core.ModelEntities.Persistency;
using GARTARO.C1.ModelEntities.Path;

namespace Example
{
    // The calling program's side: its session document, collections and variants, as the library's interfaces ask for them.
    public class Variant : IVariant
    {
        public Variant(long databaseID)
        {
            DatabaseID = databaseID;
        }

        public long DatabaseID { get; }
    }

    public class Collection : ICollection, IPersistencyCollection
    {
        public Collection(string name)
        {
            // The name and a new hyphenated GUID go into Data; the database ID stays at Data's
            // default of -1 until the layer assigns one.
            Data.CollectionName = name;
            Data.UUID = Guid.NewGuid().ToString("D");
        }

        public DatabaseCollectionData Data { get; } = new DatabaseCollectionData();
        /// <summary>
        /// Starts as true, so a newly made collection counts as changed.
        /// </summary>
        public bool IsDirty { get; set; } = true;
        /// <summary>
        /// Kept apart from Data.PrimaryVariantDatabaseID; nothing in this class copies one into the
        /// other.
        /// </summary>
        public IVariant PrimaryVariant { get; set; }
        public IVariant CompareVariant { get; set; }

        public long DatabaseID
        {
            get => Data.DatabaseID;
            set => Data.DatabaseID = value;
        }

        /// <summary>
        /// Write-only, like CompareVariantDatabaseID: the value lands in Data and is read from
        /// there.
        /// </summary>
        public long PrimaryVariantDatabaseID
        {
            set => Data.PrimaryVariantDatabaseID = value;
        }

        public long CompareVariantDatabaseID
        {
            set => Data.CompareVariantDatabaseID = value;
        }

        /// <summary>
        /// Returns the Data object itself, so edits made through Data before an insert or update
        /// are exactly what the layer reads.
        /// </summary>
        public IPersistencyCollectionData GetCollectionPersistencyData() => Data;
    }

    public class SmartCollection : Collection, ISmartCollection
    {
        public SmartCollection(string name) : base(name)
        {
        }
    }

    public class FolderCollection : Collection, IFolderCollection
    {
        public FolderCollection(string name, string path, IPersistentDocument document) : base(name)
        {
            // Path is set here rather than earlier, because the base constructor runs first with
            // Path still null.
            Path = path;
            Document = document;
            // PK -1 marks the location as not stored yet; the path object is made once, so a later
            // change to Path does not reach this location.
            Data.FolderLocationData = new LocationIdentificationData(-1L, ToCrossPlatformPath());
        }

        public string Path { get; set; }
        public PathType PathType { get; set; } = PathType.Static;
        public IPersistentDocument Document { get; }

        /// <summary>
        /// Builds a new case-sensitive path object from the current Path on each call.
        /// </summary>
        public CrossPlatformPath ToCrossPlatformPath() => new CrossPlatformPath(Path, false);
    }

    public class Session : IPersistentSession, IPersistencyDocumentData, IDocumentContentProvider
    {
        public string FolderPath { get; set; }
        public ICollection RootCollection { get; set; }
        public long CaptureNamingCounter { get; set; }
        /// <summary>
        /// Every increment defaults to 1, so counters step by one unless the program sets
        /// otherwise.
        /// </summary>
        public long CaptureNamingCounterIncrement { get; set; } = 1;
        public string CaptureNamingName { get; set; }
        public string CaptureNamingTokenBasedFormat { get; set; }
        /// <summary>
        /// This property and OutputCounterIncrement serve both IPersistentDocument and
        /// IPersistencyDocumentData.
        /// </summary>
        public long OutputCounter { get; set; }
        public long OutputCounterIncrement { get; set; } = 1;
        public long ImportNamingCounter { get; set; }
        public long ImportNamingCounterIncrement { get; set; } = 1;
        public List<string> OutputRecipes { get; set; } = new List<string>();
        /// <summary>
        /// The explicit implementation gives the library an enumeration, while the program keeps
        /// the List to add to.
        /// </summary>
        IEnumerable<string> IPersistentDocument.OutputRecipes => OutputRecipes;
        public bool IsOutputRecipesDirty { get; set; }
        public List<ICollection> RecentCollections { get; } = new List<ICollection>();
        IEnumerable<ICollection> IPersistentSession.RecentCollections => RecentCollections;
        public IFolderCollection SelectsFolderCollection { get; set; }
        public IFolderCollection OutputFolderCollection { get; set; }
        public IFolderCollection CaptureFolderCollection { get; set; }
        public IFolderCollection TrashFolderCollection { get; set; }
        public DestinationDocumentManager DestinationDocumentManager { get; } = new DestinationDocumentManager();

        /// <summary>
        /// Fixed at 1 for every Session object.
        /// </summary>
        public long DocumentPK => 1L;
        /// <summary>
        /// A new UUID for each Session object unless the program sets one.
        /// </summary>
        public string DocumentUUID { get; set; } = Guid.NewGuid().ToString("D");
        public DateTime? DocumentDateModified { get; set; }
        public DateTime? LastDocumentBackupDate { get; set; }
        public long? LastBackupRootLocation { get; set; }
        public long? LastBackupFolderLocation { get; set; }
        public long? HotFolderPathLocation { get; set; }
        public long? SelectedCollectionPK { get; set; }
        public long DocumentImportConflictCounter { get; set; }
        public string BarcodeValue { get; set; }
        public string NextCaptureKeywords { get; set; }
        public string NextCaptureMetadata { get; set; }
        public bool NextCaptureBackupEnabled { get; set; }
        public string NextCaptureBackupDestination { get; set; }
        public string GuidesSettings { get; set; }
    }
}
