using BrabeTia.Models.Products;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Admin.Apps.Prodocts
{
    /// <summary>
    /// The other half of the bundle editor: reading the bundle of the route Id into the form.
    /// </summary>
    public partial class ProductCombintDataBase
    {
        /// <summary>
        /// Loads the bundle with its class link (as Guid text for the cascader) and its tags.
        /// With no saved bundle, data becomes null, unless the form already holds this unsaved
        /// bundle, which is then kept as typed.
        /// </summary>
        protected void SetData()
        {
            using var context = _dbContextFactory.CreateDbContext();
            var row = context.ProductGroup.AsNoTracking().FirstOrDefault(e => e.ProductGroupId == Id);
            if (row == null && data?.ProductGroupId == Id)
            {
                return;
            }
            if (row != null)
            {
                row.ProductClassId = context.ProductGroupToClass.Where(e => e.ProductGroupId == Id)
                    .Select(e => e.ProductClassId.ToString()).FirstOrDefault();
                row.Tags = context.ProductGroupToTag.Where(e => e.ProductGroupId == Id)
                    .Select(e => e.ProductTag).ToList();
            }
            data = row;
        }
    }
}
