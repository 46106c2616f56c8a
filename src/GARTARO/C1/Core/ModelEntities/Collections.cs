/*
 * Declares the read-only views of collections, documents and sessions that the persistence layer
 * works with, except IsDirty and IsOutputRecipesDirty, which are also settable. The interfaces
 * build on one another: ICollection adds a compare variant and the dirty flag to
 * ISimpleCollection. IPersistentSession adds recent collections and four folder collections to
 * IPersistentDocument.
 */
using System.Collections.Generic;
using GARTARO.C1.Core.ModelEntities.Files;
using GARTARO.C1.Core.ModelEntities.Internals.Collections;

namespace GARTARO.C1.Core.ModelEntities
{
    /// <summary>The program's collections, documents and sessions as this layer sees them; the program implements them.</summary>
    public interface ISimpleCollection
    {
        IVariant PrimaryVariant { get; }
    }

    public interface ICollection : ISimpleCollection
    {
        bool IsDirty { get; set; }

        IVariant CompareVariant { get; }
    }

    public interface IPersistentDocument
    {
        string FolderPath { get; }
        ICollection RootCollection { get; }
        long CaptureNamingCounter { get; }
        long CaptureNamingCounterIncrement { get; }
        string CaptureNamingName { get; }
        string CaptureNamingTokenBasedFormat { get; }
        long OutputCounter { get; }
        long OutputCounterIncrement { get; }
        long ImportNamingCounter { get; }
        long ImportNamingCounterIncrement { get; }
        IEnumerable<string> OutputRecipes { get; }
        bool IsOutputRecipesDirty { get; set; }
    }

    public interface IPersistentSession : IPersistentDocument
    {
        /// <summary>
        /// Exposed only as IEnumerable, so this view can read the collections but not add to them.
        /// </summary>
        IEnumerable<ICollection> RecentCollections { get; }
        IFolderCollection SelectsFolderCollection { get; }
        IFolderCollection OutputFolderCollection { get; }
        IFolderCollection CaptureFolderCollection { get; }
        IFolderCollection TrashFolderCollection { get; }
    }
}
