/*
 * Test endpoint that returns a fixed string. It answers only bearer-authenticated callers in the
 * Admin role, so a successful reply shows that the token and role were accepted.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.Extensions.Logging;
using BrabeTia.Tools;
using Microsoft.AspNetCore.Authorization;

namespace BrabeTia.Admin.Controllers.Api;

[Authorize(AuthenticationSchemes = "Bearer", Roles = "Admin")]
public class SampleApiController : ControllerBase
{
    [HttpGet]
    [Route("api/sample/test")]
    public string Test()
    {
        return "123";
    }
}
