using System.Data;

namespace GARTARO.C1.Core.ModelEntities.Persistency
{
    /// <summary>
    /// A variant property and the database column (and its type) that stores it.
    /// </summary>
    public record VariantFieldInfo(string VariantPropertyName, string DatabaseKey, DbType Type);
}
