/*
 * Copies one property of a style or layer property set into a named parameter of a SQLite command.
 * On the way it turns typed values such as colors, curves, points, GUIDs and enums into the text
 * or number form stored for a variant layer. The caller supplies the command with its parameters
 * already created, the property set, and a field descriptor that pairs a property name with a
 * database key and a DbType. Properties that need special formatting are handled by name first and
 * return at once. Any other name falls through to a generic read chosen by the field's DbType.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using GARTARO.C1.Common;
using GARTARO.C1.Core.Interfaces;
using GARTARO.C1.Core;
using GARTARO.C1.Core.ImageSource;
using GARTARO.C1.Core.LensModel;
using GARTARO.C1.Core.LocalAdjustments;
using GARTARO.C1.Core.LocalAdjustments.Patch;
using GARTARO.C1.Core.LocalAdjustments.Selection;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.Interfaces;
using GARTARO.C1.Core.ModelEntities.IO;
using GARTARO.C1.Core.ModelEntities.Persistency;
using GARTARO.C1.ImageCoreWrapper;
using GARTARO.C1.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace GARTARO.C1.SQLitePersistence
{
    public partial class PersistencyLayerCommands : PersistencyLayerCommandsBase, IPersistenceService, ILocationStoreUpdaterNeededForDatabasePathLocationDataStore, ISideCarStore, IProcessHistoryProvider
    {
        /// <summary>
        /// Writes at most one parameter, cmd.Parameters[vlfi.DatabaseKey], which must already exist
        /// on the command. In the named cases a missing or unusable property skips the assignment,
        /// so the parameter keeps whatever value it had before. includeDefaults is consulted only
        /// by the generic path at the end.
        /// </summary>
        private void SetVariantLayerValue(SQLiteCommand cmd, IReadOnlyPropertySet pps, VariantFieldInfo vlfi, bool includeDefaults)
        {
            // Each case here ends in return, so the DbType-based fallback below runs only for
            // names this switch does not list.
            switch (vlfi.VariantPropertyName)
            {
                #region Style, geometry and lens properties
                case "StyleProcessingEngine":
                    // The engine is stored as its integer enum value, and only when the set is a
                    // Style; any other set leaves the parameter alone.
                    if (pps is Style style) cmd.Parameters[vlfi.DatabaseKey].Value = (int)style.ProcessingEngine; return;
                case "GeometryKeystoneTiltX":
                    // The stored field name carries a Geometry prefix, but the property set key is
                    // plain KeystoneTiltX; the Y case below follows the same mapping.
                    if (pps.TryGetValue<float>("KeystoneTiltX", out var kttx)) cmd.Parameters[vlfi.DatabaseKey].Value = kttx; return;
                case "GeometryKeystoneTiltY":
                    if (pps.TryGetValue<float>("KeystoneTiltY", out var ktty)) cmd.Parameters[vlfi.DatabaseKey].Value = ktty; return;
                case "AllowDistortedCorners":
                    // The CanvasClip enum value is widened to long before it is stored.
                    if (pps.TryGetValue<CanvasClip>("AllowDistortedCorners", out var adc)) cmd.Parameters[vlfi.DatabaseKey].Value = (long)adc; return;
                // Layer index is never written through this method, so the parameter keeps
                // whatever the caller gave it.
                case "LayerIndex": return;
                // A null result from the formatting helper skips the assignment; the Vignetting
                // case below works the same way.
                case "LensGeoAbr": if (ImagePersistency.LensGeometricAberrationStr(pps) is { } lgas) cmd.Parameters[vlfi.DatabaseKey].Value = lgas; return;
                case "Vignetting": if (ImagePersistency.LensVignettingStr(pps) is { } vs) cmd.Parameters[vlfi.DatabaseKey].Value = vs; return;
                // A Style supplies its StyleName, while every other set has Name read as a string,
                // so this case always assigns something.
                case nameof(StyleBase.Name): if (pps is Style s1) cmd.Parameters[vlfi.DatabaseKey].Value = s1.StyleName; else cmd.Parameters[vlfi.DatabaseKey].Value = pps.GetValue<string>(nameof(StyleBase.Name)); return;
                // GUIDs use the D format, 32 hex digits in hyphenated 8-4-4-4-12 groups. Only a
                // Style, or a CoreLocalAdjustmentsLayer holding a Guid UUID, gets one written;
                // other sets skip it.
                case nameof(StyleBase.UUID): if (pps is Style s2) cmd.Parameters[vlfi.DatabaseKey].Value = s2.UUID.ToString("D"); else if (pps is CoreLocalAdjustmentsLayer && pps.TryGetValue<Guid>(nameof(StyleBase.UUID), out var u)) cmd.Parameters[vlfi.DatabaseKey].Value = u.ToString("D"); return;
                case nameof(StyleBase.StyleSource): if (pps is Style s3) cmd.Parameters[vlfi.DatabaseKey].Value = s3.StyleSource; return;
                // The two shift coordinates are joined into one string by StrFloatPair_3.
                case nameof(Style_V5.LensShiftXY): if (pps.TryGetValue<ImmutablePoint>(nameof(Style_V5.LensShiftXY), out var p)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrFloatPair_3(p.X, p.Y); return;
                case nameof(Style_V5.BrushStyleUUID): if (pps.TryGetValue<Guid>(nameof(Style_V5.BrushStyleUUID), out var brushStyleUUID)) cmd.Parameters[vlfi.DatabaseKey].Value = brushStyleUUID.ToString("D"); return;
                // Both null and empty strings from the helper skip the write; the LensLightFalloff
                // case applies the same test.
                case nameof(Style_V6.LensRadialBlur): { if (ImagePersistency.LensRadialBlurPersistencyStr(pps) is { } lensRadialBlur && !string.IsNullOrEmpty(lensRadialBlur)) cmd.Parameters[vlfi.DatabaseKey].Value = lensRadialBlur; return; }
                case "LensLightFalloff": { if (ImagePersistency.LensLightFallOffStr(pps) is { } lensLightFalloff && !string.IsNullOrEmpty(lensLightFalloff)) cmd.Parameters[vlfi.DatabaseKey].Value = lensLightFalloff; return; }
                // Unlike the UUID cases, lens GUIDs are upper-cased, so a hex digit f is stored as
                // F; the LensId case below does the same.
                case nameof(Style_V6.LensRevisionId): if (pps.TryGetValue<Guid>(vlfi.VariantPropertyName, out var lensRevisionId)) cmd.Parameters[vlfi.DatabaseKey].Value = lensRevisionId.ToString("D").ToUpperInvariant(); return;
                case nameof(Style_V5.LensId): if (pps.TryGetValue<Guid>(vlfi.VariantPropertyName, out var lensId)) cmd.Parameters[vlfi.DatabaseKey].Value = lensId.ToString("D").ToUpperInvariant(); return;
                case nameof(Style_V6.GradationCurve): if (pps.TryGetValue<PointF[]>(vlfi.VariantPropertyName, out var gradationCurve)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrGradationCurve(gradationCurve); return;
                case nameof(Style_V6.CropRawUnconstrained): if (pps.TryGetValue<CropRectangle>(vlfi.VariantPropertyName, out var cr)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrCrop(cr); return;
                // Both names share the next body, which looks up the side-car ID under whichever
                // name the field carries and stores only its file name.
                case "ColorProfileForPersistency":
                case nameof(Style_V7.LccidForPersistency): if (pps.TryGetValue<McSideCarID>(vlfi.VariantPropertyName, out var mcid)) cmd.Parameters[vlfi.DatabaseKey].Value = mcid.FileName; return;
                #endregion
                #region Color Properties
                // All nine color fields share one body that reads the property under its own name
                // as ColorRGB and stores the text from StrColorRGB.
                case nameof(Style_V5.WhiteBalance):
                case nameof(Style_V5.DehazeColor):
                case nameof(Style_V7.CalculatedDehazeColor):
                case nameof(Style_V6.ColorBalanceMidtone):
                case nameof(Style_V6.ColorBalanceShadow):
                case nameof(Style_V6.ColorBalanceHighlight):
                case nameof(Style_V6.ColorBalance):
                case nameof(Style_V6.DehazeLevelLow):
                case nameof(Style_V6.DehazeLevelHigh):
                    if (pps.TryGetValue<ColorRGB>(vlfi.VariantPropertyName, out var c)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrColorRGB(c); return;
                #endregion
                #region Collections
                // Four separately stored correction lists are merged into one field, in the order
                // basic, advanced, skin, max-smooth.
                case nameof(Style_V6.ColorCorrections):
                    { var colorCorrectionList = new List<ColorCorrection>();
                        // A basic list that is present but null is replaced by the tool's default
                        // basic correction set; a null value in any of the other three adds
                        // nothing.
                        if (pps.TryGetValue<ColorCorrectionList>(nameof(StyleBase.BasicColorCorrection), out var basicCorrectionPropertyValue)) colorCorrectionList.AddRange(basicCorrectionPropertyValue ?? ToolDefaults.ColorEditor.Default8SliceBasicCorrection);
                        if (pps.TryGetValue<ColorCorrectionList>(nameof(StyleBase.AdvancedColorCorrections), out var adv)) colorCorrectionList.AddRange(adv ?? ColorCorrectionList.Empty);
                        if (pps.TryGetValue<ColorCorrectionList>(nameof(StyleBase.SkinColorCorrections), out var skin)) colorCorrectionList.AddRange(skin ?? ColorCorrectionList.Empty);
                        if (pps.TryGetValue<ColorCorrectionList>(nameof(StyleBase.MaxSmoothColorCorrections), out var maxsmooth)) colorCorrectionList.AddRange(maxsmooth ?? ColorCorrectionList.Empty);
                        // Nothing is written when none of the four keys exist or they add up to
                        // zero entries. For example, a set with only a skin list of two
                        // corrections yields a two-entry string.
                        if (colorCorrectionList.Count > 0) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrColorCorrections(colorCorrectionList);
                        return;
                    }
                // The property is read under the LayerBase name, even though the switch label
                // takes its name from Style_V18.
                case nameof(Style_V18.LayerSelectPoint): if (pps.TryGetValue<PointF>(nameof(LayerBase.LayerSelectPoint), out var p2)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrPointF(p2); return;
                case nameof(Style_V8.LensChromaFringing):
                    { if (ImagePersistency.LensChromaFringingStr(pps) is { } lensChromaFringing && !string.IsNullOrEmpty(lensChromaFringing)) cmd.Parameters[vlfi.DatabaseKey].Value = lensChromaFringing; return; }
                case nameof(Style_V6.GradationCurveBlue):
                case nameof(Style_V6.GradationCurveGreen):
                case nameof(Style_V6.GradationCurveRed):
                // The four per-channel curves share the master curve's formatting through
                // StrGradationCurve.
                case nameof(Style_V6.GradationCurveY): if (pps.TryGetValue<PointF[]>(vlfi.VariantPropertyName, out var channelCurve)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrGradationCurve(channelCurve); return;
                #endregion
                #region Bool Properties
                case nameof(Style_V5.Enabled): if (pps.TryGetValue<bool>(vlfi.VariantPropertyName, out var b)) cmd.Parameters[vlfi.DatabaseKey].Value = b; return;
                #endregion
                #region Tone and other properties

                // XrgbToString builds the text from a combined RGB property and three
                // single-channel properties, and null or whitespace results are skipped. The
                // Shadow and TargetShadow cases use the same pattern.
                case nameof(Style_V5.Midtone): if (ImagePersistency.XrgbToString(pps, nameof(Style_V5.MidtoneRGB), nameof(Style_V5.MidtoneR), nameof(Style_V5.MidtoneG), nameof(Style_V5.MidtoneB)) is { } m && !string.IsNullOrWhiteSpace(m)) cmd.Parameters[vlfi.DatabaseKey].Value = m; return;
                case nameof(Style_V5.LayerOpacity): if (pps.TryGetValue<float>(nameof(Style_V5.LayerOpacity), out var o)) cmd.Parameters[vlfi.DatabaseKey].Value = o; return;
                case nameof(Style_V5.RelativeDust):
                case nameof(Style_V5.SpotRemovalList):
                case nameof(Style_V7.RelativeSpots):
                    if (pps.TryGetValue<ImmutableList<Spot>>(vlfi.VariantPropertyName, out var spots)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrSpots(spots); return;
                // TargetEnable is always stored as 1, whatever the property set holds.
                case nameof(Style_V5.TargetEnable): cmd.Parameters[vlfi.DatabaseKey].Value = 1; return;
                case nameof(Style_V5.TargetShadow): if (ImagePersistency.XrgbToString(pps, nameof(Style_V5.TargetShadowRGB), nameof(Style_V5.TargetShadowR), nameof(Style_V5.TargetShadowG), nameof(Style_V5.TargetShadowB)) is { } ts && !string.IsNullOrWhiteSpace(ts)) cmd.Parameters[vlfi.DatabaseKey].Value = ts; return;
                // The highlight variants pass an extra 1f to XrgbToString, which the shadow and
                // midtone variants leave out.
                case nameof(Style_V5.TargetHighlight): if (ImagePersistency.XrgbToString(pps, nameof(Style_V5.TargetHighlightRGB), nameof(Style_V5.TargetHighlightR), nameof(Style_V5.TargetHighlightG), nameof(Style_V5.TargetHighlightB), 1f) is { } th && !string.IsNullOrWhiteSpace(th)) cmd.Parameters[vlfi.DatabaseKey].Value = th; return;
                // The optic center is written as two StrFloat6 values separated by a vertical bar,
                // X first.
                case nameof(Style_V5.LensOpticCenter): if (pps.TryGetValue<ImmutablePoint>(nameof(Style_V5.LensOpticCenter), out var p3)) cmd.Parameters[vlfi.DatabaseKey].Value = $"{ImagePersistency.StrFloat6(p3.X)}|{ImagePersistency.StrFloat6(p3.Y)}"; return;
                case nameof(Style_V5.Highlight): if (ImagePersistency.XrgbToString(pps, nameof(Style_V5.HighlightRGB), nameof(Style_V5.HighlightR), nameof(Style_V5.HighlightG), nameof(Style_V5.HighlightB), 1f) is { } h && !string.IsNullOrWhiteSpace(h)) cmd.Parameters[vlfi.DatabaseKey].Value = h; return;
                case nameof(Style_V5.Shadow): if (ImagePersistency.XrgbToString(pps, nameof(Style_V5.ShadowRGB), nameof(Style_V5.ShadowR), nameof(Style_V5.ShadowG), nameof(Style_V5.ShadowB)) is { } s && !string.IsNullOrWhiteSpace(s)) cmd.Parameters[vlfi.DatabaseKey].Value = s; return;
                case nameof(Style_V5.FilmGrainType): if (pps.TryGetValue<FilmGrainType>(nameof(Style_V5.FilmGrainType), out var fgType)) cmd.Parameters[vlfi.DatabaseKey].Value = (int)fgType; return;
                // This enum is stored as its number in text form, so an underlying value of 2
                // becomes "2", whereas FilmGrainType above is stored as a plain int.
                case nameof(Style_V5.ChromaticAberrationOrigin): if (pps.TryGetValue<ChromaticAberrationOrigin>(nameof(Style_V5.ChromaticAberrationOrigin), out var cao)) cmd.Parameters[vlfi.DatabaseKey].Value = ((int)cao).ToString(); return;
                // The enum value itself is assigned, which leaves its conversion to the SQLite
                // parameter.
                case nameof(Style_V5.TechnicalProcessingMethod): if (pps.TryGetValue<TechnicalProcessingMethod>(nameof(Style_V5.TechnicalProcessingMethod), out var tpm)) cmd.Parameters[vlfi.DatabaseKey].Value = tpm; return;
                case nameof(Style_V5.AllowCropOutsideOfImage): if (pps.TryGetValue<bool>(nameof(Style_V5.AllowCropOutsideOfImage), out var coo)) { cmd.Parameters[vlfi.DatabaseKey].Value = coo; } return;
                case nameof(Style_V5.CropAspectRatioName): if (pps.TryGetValue<string>(nameof(Style_V5.CropAspectRatioName), out var crn)) cmd.Parameters[vlfi.DatabaseKey].Value = crn; return;
                case nameof(Style_V6.CorrespondingPoints): if (pps.TryGetValue<ImmutableList<CorrespondingPoint>>(nameof(Style_V6.CorrespondingPoints), out var pts)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.CorrespondingPointsStr(pts); return;
                // A blank or whitespace-only curve name is not written.
                case nameof(Style_V7.FilmCurve): if (pps.TryGetValue<string>(nameof(Style_V7.FilmCurve), out var filmCurve) && !string.IsNullOrWhiteSpace(filmCurve)) cmd.Parameters[vlfi.DatabaseKey].Value = filmCurve; return;
                #endregion
                #region Custom string properties
                case nameof(Style_V5.ChromaticAberrationCustom): if (pps.TryGetValue<ChromaticAberration>(vlfi.VariantPropertyName, out var cac)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrChromaticAberration(cac); return;
                case nameof(Style_V5.ChromaticAberrationLens): if (pps.TryGetValue<ChromaticAberration>(vlfi.VariantPropertyName, out var cal)) cmd.Parameters[vlfi.DatabaseKey].Value = ImagePersistency.StrChromaticAberration(cal); return;
                // The non-short-circuit | makes both lookups run, so either property alone is
                // enough to write the field. The result takes the form amount;pattern, with the
                // amount formatted by StrFloat3.
                case nameof(Style_V5.Moire): { var moire = 0f; var moirePattern = 0; if (pps.TryGetValue<float>(nameof(Style_V5.MoireAmount), out moire) | pps.TryGetValue<int>(nameof(Style_V5.MoirePattern), out moirePattern)) cmd.Parameters[vlfi.DatabaseKey].Value = $"{ImagePersistency.StrFloat3(moire)};{moirePattern}"; return; }
                #endregion
                #region UUIDs
                // The mask GUID comes from the LocalAdjustmentsMask property; a missing or null
                // mask leaves the parameter unset.
                case nameof(LayerBase.MaskUUID): if (pps.TryGetValue<LocalAdjustmentsMask>(nameof(LayerBase.LocalAdjustmentsMask), out var l) && l is { } mask) cmd.Parameters[vlfi.DatabaseKey].Value = mask.GUID; return;
                #endregion
                #region Enum properties
                case nameof(Style_V5.UnsharpMaskMethod): if (pps.TryGetValue<UsmMethod>(nameof(Style_V5.UnsharpMaskMethod), out var usm)) cmd.Parameters[vlfi.DatabaseKey].Value = 0; return;
                #endregion
            }
            object value = null;
            // On the generic path, the field's DbType decides which typed getter reads the
            // property.
            switch (vlfi.Type)
            {
                case DbType.Boolean:
                    value = pps.GetValue<bool>(vlfi.VariantPropertyName);
                    break;
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    value = pps.GetValue<int>(vlfi.VariantPropertyName);
                    break;
                case DbType.Single:
                    // Single values are read only when the key exists, so an absent float stays
                    // null here even when includeDefaults is true.
                    if (pps is not null && pps.Contains(vlfi.VariantPropertyName))
                        value = pps.GetValue<float>(vlfi.VariantPropertyName);
                    break;
                default:
                    // Every other DbType, including text columns, reads the property as a string.
                    value = pps.GetValue<string>(vlfi.VariantPropertyName);
                    break;
            }

            // Without includeDefaults an absent property is stored as null. With it, whatever the
            // getter above returned for a missing key is kept.
            if (!includeDefaults && !pps.Contains(vlfi.VariantPropertyName))
                value = null;
            // Unlike the named cases, this path always assigns, so the parameter never keeps an
            // earlier value.
            cmd.Parameters[vlfi.DatabaseKey].Value = value;
        }
    }
}
