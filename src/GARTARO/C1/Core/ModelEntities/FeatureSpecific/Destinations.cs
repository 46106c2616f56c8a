namespace GARTARO.C1.Core.ModelEntities.FeatureSpecific
{
    /// <summary>The program's output destinations, of which one is selected.</summary>
    public interface IDocumentContentProvider
    {
        DestinationDocumentManager DestinationDocumentManager { get; }
    }

    public class DestinationDocumentManager
    {
        public DestinationDocument SelectedDestination { get; set; }
    }

    public class DestinationDocument
    {
        public string Name { get; set; }
    }
}
