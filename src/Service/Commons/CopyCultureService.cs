using System.Globalization;
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Service.Core;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Copies rows of one language to another.
/// </summary>
public class CopyCultureService
{
    readonly IDbContextFactory<BrabeTiaContext> _dbContextFactory;
    readonly UserService _userService;

    public CopyCultureService(IDbContextFactory<BrabeTiaContext> dbContextFactory, UserService userService)
    {
        _dbContextFactory = dbContextFactory;
        _userService = userService;
    }

    #region ProductClass
    /// <summary>
    /// Copies the categories into the target language under new ids. A copied category's children
    /// hang under its copy; the others become top-level categories there.
    /// </summary>
    public CopyCultureResult CopyProductClass(CultureInfo? target, HashSet<ProductClass> items)
    {
        if (target == null || items == null || items.Count == 0)
        {
            return new CopyCultureResult { Header = "複製", DefaultMessage = "請選擇語系與分類" };
        }
        using var context = _dbContextFactory.CreateDbContext();
        var user = _userService.getCurrentUser();
        var newIds = items.Select(e => e.ProductClassId).Distinct().ToDictionary(e => e, e => Guid.NewGuid());
        var copies = context.ProductClass.AsNoTracking().Where(e => newIds.Keys.Contains(e.ProductClassId)).ToList();
        foreach (var copy in copies)
        {
            copy.ProductClassKey = 0;
            copy.ProductClassId = newIds[copy.ProductClassId];
            copy.ParaentId = copy.ParaentId != null && newIds.TryGetValue(copy.ParaentId.Value, out var parentId) ? parentId : Guid.Empty;
            copy.LCID = target.LCID;
            copy.CreatedBy = copy.LastUpdateBy = user?.UserInfoId ?? Guid.Empty;
            copy.CreatedTime = copy.LastUpdateTime = DateTime.Now;
        }
        context.ProductClass.AddRange(copies);
        context.SaveChanges();
        return new CopyCultureResult { Header = "複製", DefaultMessage = $"已複製 {copies.Count} 筆分類至 {target.NativeName}" };
    }
    #endregion
}
