/*
 * Declares, read-only, the document row's fields and settings as the layer reads them; location
 * and collection references are nullable, and so are the dates. The example Session implements it
 * together with IPersistentSession, and the OutputCounter properties of both share one
 * implementation there.
 */
using System;

namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// What the document keeps in its ZDOCUMENT row and its document settings.
    /// </summary>
    public interface IPersistencyDocumentData
    {
        long DocumentPK { get; }
        string DocumentUUID { get; }
        DateTime? DocumentDateModified { get; }
        DateTime? LastDocumentBackupDate { get; }
        long? LastBackupRootLocation { get; }
        long? LastBackupFolderLocation { get; }
        long? HotFolderPathLocation { get; }
        long? SelectedCollectionPK { get; }
        long OutputCounter { get; }
        long OutputCounterIncrement { get; }
        long DocumentImportConflictCounter { get; }
        string BarcodeValue { get; }
        string NextCaptureKeywords { get; }
        string NextCaptureMetadata { get; }
        bool NextCaptureBackupEnabled { get; }
        string NextCaptureBackupDestination { get; }
        string GuidesSettings { get; }
    }
}
