/*
 * Holds the string keys under which document settings are stored, covering the barcode value, the
 * settings for the next capture and the guides settings.
 */
namespace GARTARO.DataCore
{
    /// <summary>The keys of the document's settings in ZDOCUMENTSETTING.</summary>
    public static class DocumentSettingKeysManagedWrapper
    {
        /// <summary>
        /// Const values are compiled into each caller, so changing one requires rebuilding every
        /// assembly that uses it.
        /// </summary>
        public const string DocumentSettingBarcodeValueKey = "BarcodeValue";
        public const string DocumentSettingNextCaptureKeywordsKey = "NextCaptureKeywords";
        public const string DocumentSettingNextCaptureMetadataKey = "NextCaptureMetadata";
        public const string DocumentSettingNextCaptureBackupEnabledKey = "NextCaptureBackupEnabled";
        public const string DocumentSettingNextCaptureBackupDestinationKey = "NextCaptureBackupDestination";
        public const string DocumentSettingGuidesSettingsKey = "GuidesSettings";
    }
}
