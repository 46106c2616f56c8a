namespace GARTARO.C1.Core.ModelEntities.Internals.Document
{
    /// <summary>The Core Data entities whose names key their rows in Z_PRIMARYKEY.</summary>
    public sealed class DocumentSetting
    {
    }

    public sealed class EnabledOutputRecipe
    {
    }

    public sealed class PathLocation
    {
    }
}
