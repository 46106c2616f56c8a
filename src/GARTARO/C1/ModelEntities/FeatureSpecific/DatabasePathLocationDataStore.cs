using System;
using System.Collections.Concurrent;
using System.Linq;
using GARTARO.C1.Core;
using GARTARO.C1.Core.Interfaces;

namespace GARTARO.C1.ModelEntities.FeatureSpecific
{
    /// <summary>
    /// One row of ZPATHLOCATION and the path it stands for; a relative row is resolved against the document folder.
    /// </summary>
    public class PathLocationEntry
    {
        public PathLocationEntry(long pk, string win, string mac, string rel, bool isRelative, string volume, string winAttribute, string documentFolderPath)
        {
            PK = pk;
            CrossPlatformPath = new CrossPlatformPath(isRelative ? documentFolderPath + "/" + rel : (OperatingSystem.IsWindows() ? win : mac) + rel, false);
            if (isRelative)
            {
                CrossPlatformPath.MakeRelativeIfPossible(documentFolderPath);
            }
        }

        public long PK { get; }

        public CrossPlatformPath CrossPlatformPath { get; }
    }

    /// <summary>
    /// The document's folder locations, loaded from the database; a new path gets its row through the updater.
    /// </summary>
    public class DatabasePathLocationDataStore
    {
        private readonly ILocationStoreUpdaterNeededForDatabasePathLocationDataStore mUpdater;
        private readonly string mDocumentFolderPath;

        private DatabasePathLocationDataStore(ILocationStoreUpdaterNeededForDatabasePathLocationDataStore updater, string documentFolderPath)
        {
            mUpdater = updater;
            mDocumentFolderPath = documentFolderPath;
            Locations = new ConcurrentBag<PathLocationEntry>(updater.GetPathLocations(documentFolderPath));
        }

        public ConcurrentBag<PathLocationEntry> Locations { get; }

        public static DatabasePathLocationDataStore Create(ILocationStoreUpdaterNeededForDatabasePathLocationDataStore updater, string documentFolderPath)
        {
            return new DatabasePathLocationDataStore(updater, documentFolderPath);
        }

        public PathLocationEntry FromID(long id)
        {
            return Locations.FirstOrDefault(entry => entry.PK == id);
        }

        public PathLocationEntry FromCrossPlatformPath(CrossPlatformPath cpp)
        {
            return Locations.FirstOrDefault(entry => entry.CrossPlatformPath.ArePathsEqual(cpp));
        }

        /// <summary>The PK of the path's location, a new row when the path is new.</summary>
        public long AddNew(CrossPlatformPath cpp)
        {
            return mUpdater.InsertNewPathLocation(cpp, this, mDocumentFolderPath);
        }
    }
}
