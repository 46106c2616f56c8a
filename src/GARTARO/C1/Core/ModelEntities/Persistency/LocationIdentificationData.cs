namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// A folder location: its ZPATHLOCATION PK (-1 while not stored) and its path.
    /// </summary>
    public interface ILocationIdentificationData
    {
        long DatabaseId { get; set; }

        CrossPlatformPath PathDetails { get; }
    }

    public class LocationIdentificationData : ILocationIdentificationData
    {
        public LocationIdentificationData(long databaseId, CrossPlatformPath pathDetails)
        {
            DatabaseId = databaseId;
            PathDetails = pathDetails;
        }

        public long DatabaseId { get; set; }

        public CrossPlatformPath PathDetails { get; }
    }

    /// <summary>
    /// A variant linked to a collection.
    /// </summary>
    public interface IVariantInCollectionLinkDatabaseData
    {
        long CollectionId { get; }

        long VariantId { get; }
    }

    public record VariantInCollectionLinkDatabaseData(long CollectionId, long VariantId) : IVariantInCollectionLinkDatabaseData;
}
