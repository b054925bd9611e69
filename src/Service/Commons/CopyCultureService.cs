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
public partial class CopyCultureService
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
        using var trans = context.Database.BeginTransaction();
        try
        {
            var user = _userService.getCurrentUser();
            var productClass = context.ProductClass.AsNoTracking().FirstOrDefault(e => e.ProductClassId == targetClassId);
            foreach (var item in items)
            {
                var product = context.Product.AsNoTracking().First(e => e.ProductKey == item.ProductKey);
                var oldId = product.ProductId;
                product.ProductKey = 0;
                product.ProductId = Guid.NewGuid();
                product.LCID = target.LCID;
                product.ProductClassName = productClass?.ProductClassName;
                product.ProductClassKey = productClass?.ProductClassKey ?? 0;
                product.CreatedBy = product.LastUpdateBy = user.UserInfoId;
                product.CreatedTime = product.LastUpdateTime = DateTime.Now;
                context.Product.Add(product);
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
                context.SaveChanges();
            }
            trans.Commit();
            return new CopyCultureResult { Header = "完成", DefaultMessage = $"已複製 {items.Count} 筆產品至 {target.DisplayName}" };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            trans.Rollback();
            return new CopyCultureResult { Header = "失敗", DefaultMessage = "複製失敗" };
        }
    }

    #endregion products
}
