// Stand-in for the image engine's model (value types and settings of styles and layers), which is not rebuilt here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GARTARO.ModelCoreWrapper;

namespace GARTARO.C1.Common
{
    public record ColorRGB(float R, float G, float B);

    public record ImmutablePoint(float X, float Y);
}

namespace GARTARO.C1.Core.ImageSource
{
    public record McSideCarID(string FileName);
}

namespace GARTARO.C1.Core.LensModel
{
    public record ChromaticAberration(float Red, float Blue);

    public enum ChromaticAberrationOrigin { None, Lens, Custom }
}

namespace GARTARO.C1.Core.LocalAdjustments.Patch
{
    public record Spot(float X, float Y, float Radius);
}

namespace GARTARO.C1.Core.LocalAdjustments.Selection
{
    public record LocalAdjustmentsMask(Guid GUID);
}

namespace GARTARO.C1.ImageCoreWrapper
{
    public record CropRectangle(float X, float Y, float Width, float Height);

    public record CorrespondingPoint(PointF Source, PointF Target);

    public enum CanvasClip { Clip, AllowDistortedCorners }

    public enum FilmGrainType { Standard, Cubic, Tabular }

    public enum TechnicalProcessingMethod { None, Normal, Strong }

    public enum UsmMethod { Standard, Advanced }
}

namespace GARTARO.ModelCoreWrapper
{
    public record ColorCorrection(float Hue, float Saturation, float Lightness);

    public class ColorCorrectionList : List<ColorCorrection>
    {
        public ColorCorrectionList(IEnumerable<ColorCorrection> corrections) : base(corrections)
        {
        }

        public static ColorCorrectionList Empty => new ColorCorrectionList(Enumerable.Empty<ColorCorrection>());
    }
}

namespace GARTARO.C1.ModelEntities
{
    public static class ToolDefaults
    {
        public static class ColorEditor
        {
            /// <summary>Eight hue slices, 45 degrees apart, left as they are.</summary>
            public static ColorCorrectionList Default8SliceBasicCorrection => new ColorCorrectionList(Enumerable.Range(0, 8).Select(slice => new ColorCorrection(slice * 45f, 0f, 0f)));
        }
    }
}
