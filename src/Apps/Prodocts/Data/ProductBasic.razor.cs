/*
 * Blazor form component that edits a product and its SEO record, both passed in by the parent,
 * loads product class options once at setup for the current culture, and copies each product name
 * edit into the SEO title, keyword and OG title fields.
 */
using BrabeTia.Models.Products;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System.Globalization;

#nullable disable warnings
namespace BrabeTia.Admin.Apps.Prodocts.Data
{
    public partial class ProductBasic
    {
        protected bool success;
        protected MudForm form = new MudForm();
        protected string[] errors = new string[0];

        [Parameter]
        public Product data { get; set; }
        [Parameter]
        public ProductSeo productSeo { get; set; }

        #region Function

        /// <summary>
        /// Runs once before first render, so the class options follow the culture active at that
        /// moment and do not refresh if the culture changes later.
        /// </summary>
        protected override void OnInitialized()
        {
            //取得產品分類分類
            Items = _optionsService.GetProductClassOptions(false, false, CultureInfo.CurrentCulture.LCID);
        }
        #endregion

        /// <summary>
        /// Every name edit overwrites all three SEO fields, discarding anything typed into them
        /// earlier; the parent must set both data and productSeo, or this throws
        /// NullReferenceException.
        /// </summary>
        protected void OnProductNameChanged(string Value)
        {
            data.ProductName = Value;
            productSeo.ProductMetaTitle = Value;
            productSeo.ProductMetaKeyWord = Value;
            productSeo.ProductMetaOGTitle = Value;
        }
    }
}
