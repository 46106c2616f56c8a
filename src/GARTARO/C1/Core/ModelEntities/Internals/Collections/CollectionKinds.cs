using GARTARO.C1.ModelEntities.Path;

namespace GARTARO.C1.Core.ModelEntities.Internals.Collections
{
    /// <summary>A collection that shows a folder of the file system.</summary>
    public interface IFolderCollection : ICollection
    {
        PathType PathType { get; }

        IPersistentDocument Document { get; }

        CrossPlatformPath ToCrossPlatformPath();
    }

    /// <summary>The collection kinds whose images are counted each their own way.</summary>
    public interface ISmartCollection : ICollection
    {
    }

    public interface ICatalogAllImagesCollection : ICollection
    {
    }

    public interface ICatalogReferenceFolderCollection : ICollection
    {
    }

    public interface ICatalogInternalsFolderCollection : ICollection
    {
    }

    public interface ITrashCollection : ICollection
    {
    }
}
