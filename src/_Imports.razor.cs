using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components;
using static Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using BrabeTia;
using BrabeTia.Admin;
using BrabeTia.Common;
using BrabeTia.Common.DataTools;
using BrabeTia.Data.Models.Core;
using BrabeTia.Interface;
using BrabeTia.Models;
using BrabeTia.Models.Core;
using BrabeTia.Models.EPaper;
using BrabeTia.Service;
using BrabeTia.Service.Common;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using BrabeTia.Service.EPaper;
using BrabeTia.Service.Orders;
using BrabeTia.Service.WebSites;
using BrabeTia.Shares;
using BrabeTia.Shares.Data;
using BrabeTia.Shares.Extensions;
using BrabeTia.Shares.Modals;
using BrabeTia.Type;
using LineBotSDK;
using MudBlazor;
using MudBlazor.Utilities;

namespace BrabeTia.Admin
{
    /// <summary>
    /// Class form of _Imports.razor; its using directives apply to every component in this folder
    /// and below. The render tree stays empty because this file only carries those directives and
    /// renders nothing itself.
    /// </summary>
    public class _Imports : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
