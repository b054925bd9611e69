/*
 * An empty, obsolete-marked subclass of the isRock LineWebHookControllerBase that adds no
 * behavior; LineApiController inherits the webhook handling through it.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BootstrapBlazor.Components;
using isRock.LineBot;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;
using System;
using System.Web;

namespace BrabeTia.Admin.Controllers;

[Obsolete]
public class LineWebHookControllerBaseExt : LineWebHookControllerBase
{
    
    public LineWebHookControllerBaseExt()
    {
      
    }
}
