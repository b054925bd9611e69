/*
 * Copies product and category rows into another language. It reads each source row untracked,
 * resets its key to 0, gives it a fresh Guid and the target LCID, and adds it back as a new row.
 * Each method opens its own context from the factory and stamps the rows with the user from
 * UserService. CopyProducts runs inside one transaction and saves each product before its child
 * rows, so the generated ProductKey can be copied onto them; an exception rolls the batch back and
 * reports failure. CopyProductClass adds all copies in one SaveChanges, without a transaction.
 */
using System.Globalization;
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Service.Core;
using Microsoft.EntityFrameworkCore;
using Serilog;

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

    #region products

    /// <summary>
    /// Copies the products, with their descriptions, variants and their spec values, images and
    /// SEO, into the target language, linked to targetClassId (none when Guid.Empty).
    /// </summary>
    public CopyCultureResult CopyProducts(CultureInfo target, HashSet<Product> items, Guid targetClassId)
    {
        using var context = _dbContextFactory.CreateDbContext();
        // The transaction spans the whole set, so the per-product SaveChanges calls below stay
        // uncommitted until Commit and can be undone together.
        using var trans = context.Database.BeginTransaction();
        try
        {
            var user = _userService.getCurrentUser();
            // productClass is null when targetClassId is Guid.Empty or matches no category; the
            // copies then get no class name, ProductClassKey 0 and no ProductToClass link.
            var productClass = context.ProductClass.AsNoTracking().FirstOrDefault(e => e.ProductClassId == targetClassId);
            foreach (var item in items)
            {
                // Because the entity is loaded untracked, it can be reused as the new row: with
                // its key set to 0, Add inserts it and the database assigns the key. First throws
                // when the key no longer exists, which ends in the catch.
                var product = context.Product.AsNoTracking().First(e => e.ProductKey == item.ProductKey);
                // The source id is kept because the child rows below are found by the old
                // ProductId after the entity has taken its new one.
                var oldId = product.ProductId;
                product.ProductKey = 0;
                product.ProductId = Guid.NewGuid();
                product.LCID = target.LCID;
                product.ProductClassName = productClass?.ProductClassName;
                product.ProductClassKey = productClass?.ProductClassKey ?? 0;
                product.CreatedBy = product.LastUpdateBy = user.UserInfoId;
                product.CreatedTime = product.LastUpdateTime = DateTime.Now;
                context.Product.Add(product);
                // This save fills product.ProductKey with the generated value, which the
                // descriptions, variants, images and SEO rows below copy; without it they would
                // carry 0.
                context.SaveChanges();

                if (productClass != null)
                {
                    context.ProductToClass.Add(new ProductToClass { ProductId = product.ProductId, ProductClassId = productClass.ProductClassId });
                }
                foreach (var desc in context.ProductDesc.AsNoTracking().Where(e => e.ProductId == oldId).ToList())
                {
                    desc.ProductDescKey = 0;
                    desc.ProductDescId = Guid.NewGuid();
                    desc.ProductId = product.ProductId;
                    desc.ProductKey = product.ProductKey;
                    context.ProductDesc.Add(desc);
                }
                foreach (var detail in context.ProductDetail.AsNoTracking().Where(e => e.ProductId == oldId).ToList())
                {
                    // The new variant id is made first so the spec values, still found by the old
                    // ProductDetailId, can point to it before the variant itself is renamed.
                    var detailId = Guid.NewGuid();
                    foreach (var value in context.ProducePriceSpecExt.AsNoTracking().Where(e => e.ProductDetailId == detail.ProductDetailId).ToList())
                    {
                        value.ProducePriceSpecExtKey = 0;
                        value.ProductDetailId = detailId;
                        value.ProductId = product.ProductId;
                        context.ProducePriceSpecExt.Add(value);
                    }
                    detail.ProductDetailKey = 0;
                    detail.ProductDetailId = detailId;
                    detail.ProductId = product.ProductId;
                    detail.ProductKey = product.ProductKey;
                    context.ProductDetail.Add(detail);
                }
                foreach (var image in context.ProductImage.AsNoTracking().Where(e => e.ProductId == oldId).ToList())
                {
                    image.ProductImageKey = 0;
                    image.ProductImageId = Guid.NewGuid();
                    image.ProductId = product.ProductId;
                    image.ProductKey = product.ProductKey;
                    context.ProductImage.Add(image);
                }
                foreach (var seo in context.ProductSeo.AsNoTracking().Where(e => e.ProductId == oldId).ToList())
                {
                    seo.ProductSeoKey = 0;
                    seo.ProductSeoId = Guid.NewGuid();
                    seo.ProductId = product.ProductId;
                    seo.ProductKey = product.ProductKey;
                    context.ProductSeo.Add(seo);
                }
                // Saves the link and all child rows of this product; a failure on any product
                // stops the loop, and the catch rolls back the products already saved.
                context.SaveChanges();
            }
            trans.Commit();
            // items.Count is the number asked for; a missing product throws, so on success it
            // matches the number copied.
            return new CopyCultureResult { Header = "完成", DefaultMessage = $"已複製 {items.Count} 筆產品至 {target.DisplayName}" };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            // The rollback undoes every product saved so far in this call, so a failed copy leaves
            // no partial rows.
            trans.Rollback();
            return new CopyCultureResult { Header = "失敗", DefaultMessage = "複製失敗" };
        }
    }

    #endregion products

    #region ProductClass
    /// <summary>
    /// Copies the categories into the target language under new ids. A copied category's children
    /// hang under its copy; the others become top-level categories there.
    /// </summary>
    public CopyCultureResult CopyProductClass(CultureInfo? target, HashSet<ProductClass> items)
    {
        // A missing language or empty selection returns a prompt without opening a context.
        if (target == null || items == null || items.Count == 0)
        {
            return new CopyCultureResult { Header = "複製", DefaultMessage = "請選擇語系與分類" };
        }
        using var context = _dbContextFactory.CreateDbContext();
        var user = _userService.getCurrentUser();
        // Maps each selected id to a new one, e.g. parent A and child B selected give A→A' and
        // B→B'; Distinct keeps ToDictionary from throwing when two passed objects share an id.
        var newIds = items.Select(e => e.ProductClassId).Distinct().ToDictionary(e => e, e => Guid.NewGuid());
        // The rows are reloaded, so the copies carry the stored values rather than the passed
        // objects, and ids no longer in the table are skipped.
        var copies = context.ProductClass.AsNoTracking().Where(e => newIds.Keys.Contains(e.ProductClassId)).ToList();
        foreach (var copy in copies)
        {
            copy.ProductClassKey = 0;
            copy.ProductClassId = newIds[copy.ProductClassId];
            // Example: B's parent A was selected, so B' hangs under A'. A category whose parent
            // was not selected, or that has none, gets Guid.Empty, which GetProductClassOptions
            // treats as top-level.
            copy.ParaentId = copy.ParaentId != null && newIds.TryGetValue(copy.ParaentId.Value, out var parentId) ? parentId : Guid.Empty;
            copy.LCID = target.LCID;
            // With nobody signed in, the user stamps fall back to Guid.Empty.
            copy.CreatedBy = copy.LastUpdateBy = user?.UserInfoId ?? Guid.Empty;
            copy.CreatedTime = copy.LastUpdateTime = DateTime.Now;
        }
        context.ProductClass.AddRange(copies);
        context.SaveChanges();
        // copies.Count can be lower than the selection when some ids were no longer found.
        return new CopyCultureResult { Header = "複製", DefaultMessage = $"已複製 {copies.Count} 筆分類至 {target.NativeName}" };
    }
    #endregion
}
