// Stand-in for the MimeMapping package used by the product pages:
// MimeUtility.GetMimeMapping(fileName), backed by ASP.NET Core's FileExtensionContentTypeProvider.
using Microsoft.AspNetCore.StaticFiles;

namespace MimeMapping;

public static class MimeUtility
{
    private static readonly FileExtensionContentTypeProvider Provider = new();

    /// <summary>Content type for the file name's extension, or application/octet-stream.</summary>
    public static string GetMimeMapping(string fileName)
    {
        return Provider.TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
    }
}
