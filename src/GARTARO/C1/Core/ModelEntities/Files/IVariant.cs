namespace GARTARO.C1.Core.ModelEntities.Files
{
    /// <summary>A variant of an image; its ZVARIANT PK, or -1 while it is not in the database.</summary>
    public interface IVariant
    {
        long DatabaseID { get; }
    }
}
