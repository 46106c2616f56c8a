// Stand-in for the image engine's model (how style values are written as text), which is not rebuilt here.
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GARTARO.C1.Common;
using GARTARO.C1.Core.LensModel;
using GARTARO.C1.Core.LocalAdjustments.Patch;
using GARTARO.C1.Core.ModelEntities.Interfaces;
using GARTARO.C1.ImageCoreWrapper;
using GARTARO.ModelCoreWrapper;

namespace GARTARO.C1.Core.ModelEntities.IO
{
    public static class ImagePersistency
    {
        public static string StrFloat3(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        public static string StrFloat6(float value) => value.ToString("0.######", CultureInfo.InvariantCulture);

        public static string StrFloatPair_3(float x, float y) => Floats(x, y);

        public static string StrPointF(PointF point) => Floats(point.X, point.Y);

        public static string StrColorRGB(ColorRGB color) => Floats(color.R, color.G, color.B);

        public static string StrCrop(CropRectangle crop) => Floats(crop.X, crop.Y, crop.Width, crop.Height);

        public static string StrChromaticAberration(ChromaticAberration aberration) => Floats(aberration.Red, aberration.Blue);

        public static string StrGradationCurve(PointF[] curve) => string.Join("|", curve.Select(StrPointF));

        public static string StrSpots(ImmutableList<Spot> spots) => string.Join("|", spots.Select(spot => Floats(spot.X, spot.Y, spot.Radius)));

        public static string StrColorCorrections(List<ColorCorrection> corrections) => string.Join("|", corrections.Select(c => Floats(c.Hue, c.Saturation, c.Lightness)));

        public static string CorrespondingPointsStr(ImmutableList<CorrespondingPoint> points) => string.Join("|", points.Select(p => StrPointF(p.Source) + ";" + StrPointF(p.Target)));

        /// <summary>A master value and its red, green and blue values; null when the set has none of them.</summary>
        public static string XrgbToString(IReadOnlyPropertySet pps, string rgb, string r, string g, string b, float defaultValue = 0f)
        {
            string[] names = { rgb, r, g, b };
            return names.Any(pps.Contains) ? Floats(names.Select(name => pps.TryGetValue(name, out float value) ? value : defaultValue).ToArray()) : null;
        }

        public static string LensGeometricAberrationStr(IReadOnlyPropertySet pps) => LensValues(pps, "LensGeoAbr");

        public static string LensVignettingStr(IReadOnlyPropertySet pps) => LensValues(pps, "Vignetting");

        public static string LensRadialBlurPersistencyStr(IReadOnlyPropertySet pps) => LensValues(pps, "LensRadialBlur");

        public static string LensLightFallOffStr(IReadOnlyPropertySet pps) => LensValues(pps, "LensLightFalloff");

        public static string LensChromaFringingStr(IReadOnlyPropertySet pps) => LensValues(pps, "LensChromaFringing");

        private static string LensValues(IReadOnlyPropertySet pps, string name) => pps.TryGetValue(name, out float[] values) ? Floats(values) : null;

        private static string Floats(params float[] values) => string.Join(";", values.Select(StrFloat3));
    }
}
