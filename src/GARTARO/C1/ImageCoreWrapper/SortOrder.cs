using System;

namespace GARTARO.C1.ImageCoreWrapper
{
    /// <summary>What a collection's images are sorted by.</summary>
    public enum SortOrder
    {
        Name,
        CaptureDate,
        ImportDate,
        Rating
    }

    /// <summary>A sort order and its direction as the text stored in ZSORTORDER ("Name ASC").</summary>
    public static class SortOrderParser
    {
        public static string SortOrderToString(SortOrder order, bool ascending)
        {
            return order + (ascending ? " ASC" : " DESC");
        }

        public static SortOrder StringToSortOrder(string text, out bool ascending)
        {
            string[] parts = (text ?? string.Empty).Split(' ');
            ascending = parts.Length < 2 || parts[1] != "DESC";
            return Enum.TryParse(parts[0], out SortOrder order) ? order : default;
        }
    }
}
