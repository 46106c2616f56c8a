// Stand-in for the image engine's model (styles and layers as sets of named values), which is not rebuilt here.
using System;
using System.Collections.Generic;
using System.Drawing;
using GARTARO.C1.Core.LocalAdjustments.Selection;
using GARTARO.C1.Core.ModelEntities.Interfaces;
using GARTARO.ModelCoreWrapper;

namespace GARTARO.C1.Core.ModelEntities.Interfaces
{
    public interface IReadOnlyPropertySet
    {
        bool TryGetValue<T>(string name, out T value);

        T GetValue<T>(string name);

        bool Contains(string name);
    }
}

namespace GARTARO.C1.ImageCoreWrapper
{
    public class PropertySet : IReadOnlyPropertySet
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public void SetValue(string name, object value) => mValues[name] = value;

        public bool TryGetValue<T>(string name, out T value)
        {
            bool found = mValues.TryGetValue(name, out object stored) && stored is T;
            value = found ? (T)stored : default;
            return found;
        }

        public T GetValue<T>(string name) => TryGetValue(name, out T value) ? value : default;

        public bool Contains(string name) => mValues.ContainsKey(name);
    }

    public class StyleBase : PropertySet
    {
        public string Name => GetValue<string>(nameof(Name));
        public Guid UUID => GetValue<Guid>(nameof(UUID));
        public string StyleSource => GetValue<string>(nameof(StyleSource));
        public ColorCorrectionList BasicColorCorrection => GetValue<ColorCorrectionList>(nameof(BasicColorCorrection));
        public ColorCorrectionList AdvancedColorCorrections => GetValue<ColorCorrectionList>(nameof(AdvancedColorCorrections));
        public ColorCorrectionList SkinColorCorrections => GetValue<ColorCorrectionList>(nameof(SkinColorCorrections));
        public ColorCorrectionList MaxSmoothColorCorrections => GetValue<ColorCorrectionList>(nameof(MaxSmoothColorCorrections));
    }

    public class Style : StyleBase
    {
        public int ProcessingEngine => GetValue<int>(nameof(ProcessingEngine));
        public string StyleName => Name;
    }

    /// <summary>The property names that each style version brought.</summary>
    public enum Style_V5
    {
        LensShiftXY, BrushStyleUUID, LensId, WhiteBalance, DehazeColor, Enabled, LayerOpacity, RelativeDust, SpotRemovalList, LensOpticCenter,
        Midtone, MidtoneRGB, MidtoneR, MidtoneG, MidtoneB, Highlight, HighlightRGB, HighlightR, HighlightG, HighlightB, Shadow, ShadowRGB, ShadowR, ShadowG, ShadowB,
        TargetEnable, TargetShadow, TargetShadowRGB, TargetShadowR, TargetShadowG, TargetShadowB,
        TargetHighlight, TargetHighlightRGB, TargetHighlightR, TargetHighlightG, TargetHighlightB,
        FilmGrainType, ChromaticAberrationOrigin, ChromaticAberrationCustom, ChromaticAberrationLens, TechnicalProcessingMethod,
        AllowCropOutsideOfImage, CropAspectRatioName, Moire, MoireAmount, MoirePattern, UnsharpMaskMethod
    }

    public enum Style_V6
    {
        LensRadialBlur, LensRevisionId, GradationCurve, GradationCurveRed, GradationCurveGreen, GradationCurveBlue, GradationCurveY, CropRawUnconstrained,
        ColorBalance, ColorBalanceShadow, ColorBalanceMidtone, ColorBalanceHighlight, DehazeLevelLow, DehazeLevelHigh, ColorCorrections, CorrespondingPoints
    }

    public enum Style_V7
    {
        LccidForPersistency, CalculatedDehazeColor, RelativeSpots, FilmCurve
    }

    public enum Style_V8
    {
        LensChromaFringing
    }

    public enum Style_V18
    {
        LayerSelectPoint
    }
}

namespace GARTARO.C1.Core.LocalAdjustments
{
    using GARTARO.C1.ImageCoreWrapper;

    public class LayerBase : PropertySet
    {
        public PointF LayerSelectPoint => GetValue<PointF>(nameof(LayerSelectPoint));
        public LocalAdjustmentsMask LocalAdjustmentsMask => GetValue<LocalAdjustmentsMask>(nameof(LocalAdjustmentsMask));
        public Guid? MaskUUID => LocalAdjustmentsMask?.GUID;
    }

    public class CoreLocalAdjustmentsLayer : LayerBase
    {
    }
}
