/*
 * Builds an Excel sign-in report for one activity and sends it as a download. The activity is
 * found by the requested id (404 if absent), and its key selects the sign-up rows. EPPlus then
 * writes a header row plus one row per sign-up, and the saved workbook bytes are returned as an
 * .xlsx file.
 */
using BrabeTia.Context;
using BrabeTia.Models.SignUp;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using OfficeOpenXml;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;

namespace BrabeTia.Admin.Controllers
{
    /// <summary>
    /// Only authenticated users reach the export.
    /// </summary>
    [Authorize]
    public class AdminExportController : Controller
    {
        private IDbContextFactory<BrabeTiaContext> _dbContextFactory;
        private ISignUpService _signUpService;
        public AdminExportController(IDbContextFactory<BrabeTiaContext> dbContextFactory, ISignUpService signUpService)
        {
            _dbContextFactory = dbContextFactory;
            _signUpService = signUpService;
        }

        public IActionResult SignInDataExport(Guid ActivitySettingId)
        {
            ActivitySetting orgData;
            using (var dbContext = _dbContextFactory.CreateDbContext())
            {
               orgData = dbContext.ActivitySetting.Where(e => e.ActivitySettingId == ActivitySettingId).FirstOrDefault();
               if (orgData == null) return NotFound();
               // Sign-up rows reference the activity by ActivitySettingKey, not by the requested
               // id; with no sign-ups the sheet holds only the header row.
               var list = dbContext.SignUpDetail.Where(e => e.ActivitySettingKey == orgData.ActivitySettingKey).ToList();

               byte[] data = new byte[10];
               using ExcelPackage excelPackage = new ExcelPackage();
               excelPackage.Workbook.Worksheets.Add("簽到記錄");
               var worksheet = excelPackage.Workbook.Worksheets["簽到記錄"];
               worksheet.Cells[1, 1].Value = "身分證字號";
               worksheet.Cells[1, 2].Value = "姓名";
                // Sign-in columns start at column 3, after the two identity columns. With
                // SignTimes 3 the headers land in columns 3, 4 and 5, and with SignTimes 0 or less
                // no sign-in header is written.
                for(int x = 1;x<=orgData.SignTimes;x++)
                {
                    worksheet.Cells[1, x+2].Value = "第" + x.ToString() + "次簽到" ;
                }
                // List item x goes to sheet row x + 2 because rows are 1-based and row 1 holds the
                // headers.
                for(int x = 0; x<list.Count;x++)
                {
                    worksheet.Cells[x+2, 1].Value = list[x].SignUpPid;
                    worksheet.Cells[x+2, 2].Value = list[x].SignUpName;
                    // Each guard fills one fixed time field, so at most five sign-in values are
                    // written per row; with SignTimes 7, columns 8 and 9 get headers but no
                    // values.
                    if(orgData.SignTimes>0)
                    {
                        worksheet.Cells[x + 2, 3].Value = list[x].StrSignUpTime1;
                    }
                    if (orgData.SignTimes > 1)
                    {
                        worksheet.Cells[x + 2, 4].Value = list[x].StrSignUpTime2;
                    }
                    if (orgData.SignTimes > 2)
                    {
                        worksheet.Cells[x + 2, 5].Value = list[x].StrSignUpTime3;
                    }
                    if (orgData.SignTimes > 3)
                    {
                        worksheet.Cells[x + 2, 6].Value = list[x].StrSignUpTime4;
                    }
                    if (orgData.SignTimes > 4)
                    {
                        worksheet.Cells[x + 2, 7].Value = list[x].StrSignUpTime5;
                    }
                }

                string fileName = orgData.ActivitySettingName + "簽到紀錄";
                using MemoryStream memStream = new MemoryStream();
                excelPackage.SaveAs(memStream);//在memStream中存入excelPackage
                data = memStream.ToArray();
                //這裏就比較有趣，他會真的下載資料來
                return File(data, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName + ".xlsx");
            }
            
        }
    }
}
