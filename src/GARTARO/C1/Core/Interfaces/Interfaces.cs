using System.Collections.Generic;
using GARTARO.C1.ModelEntities.FeatureSpecific;

namespace GARTARO.C1.Core.Interfaces
{
    /// <summary>The program's persistence service, which this layer is.</summary>
    public interface IPersistenceService
    {
    }

    /// <summary>The program's store of side car data, which this layer is.</summary>
    public interface ISideCarStore
    {
    }

    /// <summary>The program's source of process history, which this layer is.</summary>
    public interface IProcessHistoryProvider
    {
    }

    /// <summary>
    /// What a <see cref="DatabasePathLocationDataStore"/> asks of the database: its rows, and a row for a new path.
    /// </summary>
    public interface ILocationStoreUpdaterNeededForDatabasePathLocationDataStore
    {
        IEnumerable<PathLocationEntry> GetPathLocations(string argDocumentFolderPath);

        long InsertNewPathLocation(CrossPlatformPath cpp, DatabasePathLocationDataStore databasePathLocationDataStore, string argDocumentFolderPath);
    }
}
