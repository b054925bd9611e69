/*
 * Decodes a source image, resizes it by a scale factor with linear filtering and mipmaps, and
 * writes it in the format picked from the target file's extension, creating the target folder when
 * it is absent.
 */
using SkiaSharp;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Image helpers for uploads.
/// </summary>
public class ImageService
{
    /// <summary>Writes a copy of an image scaled by the given factor.</summary>
    public void MakeThumbnail(string sourceFolder, string sourceFileName, float scale, string targetFolder, string targetFileName)
    {
        using var source = SKBitmap.Decode(Path.Combine(sourceFolder, sourceFileName));
        // Sizes are truncated and kept at least 1, e.g. 1000×600 at 0.15 gives 150×90, and at
        // 0.001 gives 1×1.
        var info = new SKImageInfo(Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
        using var scaled = source.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        using var image = SKImage.FromBitmap(scaled);
        // A .gif target receives PNG data under the .gif name; any other unknown extension gives
        // JPEG at quality 90.
        var format = Path.GetExtension(targetFileName).ToLowerInvariant() switch
        {
            ".png" => SKEncodedImageFormat.Png,
            ".webp" => SKEncodedImageFormat.Webp,
            ".gif" => SKEncodedImageFormat.Png,
            _ => SKEncodedImageFormat.Jpeg,
        };
        using var data = image.Encode(format, 90);
        Directory.CreateDirectory(targetFolder);
        using var output = File.Create(Path.Combine(targetFolder, targetFileName));
        data.SaveTo(output);
    }
}
