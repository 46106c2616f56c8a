namespace GARTARO.C1.ModelEntities.Path
{
    /// <summary>How a folder collection's path is kept: as it is, or relative to the document folder where it can be.</summary>
    public enum PathType
    {
        Static,
        Dynamic
    }
}
