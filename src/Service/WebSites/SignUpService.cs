/*
 * Filters sign-ups by keyword and creation day, attaches each one's activity and session, and
 * exports chosen sign-ups to an xlsx sheet with EPPlus. The query runs on the injected context and
 * is returned unexecuted. The export reuses it with a fresh search bar and then narrows it by key,
 * so both share the same joins and projection.
 */
using BrabeTia.Context;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;

namespace BrabeTia.Service.WebSites;

/// <summary>
/// Sign-up queries of the activity pages.
/// </summary>
public class SignUpService : ISignUpService
{
    readonly BrabeTiaContext _context;

    public SignUpService(BrabeTiaContext context)
    {
        _context = context;
    }

    public IQueryable<SignUp> GetSignUpQuery(ViewSearchBar searchBar)
    {
        var signUps = _context.SignUp.AsNoTracking();
        // The keyword is matched as a substring of the contact, the phone or the e-mail; a null or
        // empty keyword adds no filter.
        if (!string.IsNullOrEmpty(searchBar.KeyWord))
        {
            signUps = signUps.Where(e => e.ContactName.Contains(searchBar.KeyWord) || e.Phone.Contains(searchBar.KeyWord) || e.EMail.Contains(searchBar.KeyWord));
        }
        if (searchBar.sDate.HasValue)
        {
            // The start is cut to midnight, so every time on the start day is included.
            var from = searchBar.sDate.Value.Date;
            signUps = signUps.Where(e => e.CreatedTime >= from);
        }
        if (searchBar.eDate.HasValue)
        {
            // The end becomes the next midnight and is exclusive, so the whole end day counts: an
            // eDate of day D at 15:00 keeps rows before D+1 at 00:00.
            var to = searchBar.eDate.Value.Date.AddDays(1);
            signUps = signUps.Where(e => e.CreatedTime < to);
        }
        // Left joins keep sign-ups whose activity or session is missing, leaving Activity or
        // ActivitySetting null; projecting into new SignUp objects fills those properties on
        // untracked objects.
        return from s in signUps
               join a in _context.Activity on s.ActivityKey equals a.ActivityKey into activities
               from a in activities.DefaultIfEmpty()
               join t in _context.ActivitySetting on s.ActivitySettingKey equals t.ActivitySettingKey into settings
               from t in settings.DefaultIfEmpty()
               select new SignUp
               {
                   SignUpKey = s.SignUpKey,
                   SignUpId = s.SignUpId,
                   ActivityKey = s.ActivityKey,
                   ActivitySettingKey = s.ActivitySettingKey,
                   ContactName = s.ContactName,
                   Phone = s.Phone,
                   EMail = s.EMail,
                   Address = s.Address,
                   CreatedBy = s.CreatedBy,
                   CreatedTime = s.CreatedTime,
                   LastUpdateBy = s.LastUpdateBy,
                   LastUpdateTime = s.LastUpdateTime,
                   Activity = a,
                   ActivitySetting = t,
               };
    }

    public ViewExportFile GetSignUpExport(List<int> signUpKeys)
    {
        // Keys with no matching sign-up are simply absent, and the rows come out in key order.
        var list = GetSignUpQuery(new ViewSearchBar()).Where(e => signUpKeys.Contains(e.SignUpKey)).OrderBy(e => e.SignUpKey).ToList();
        using var package = new ExcelPackage();
        var worksheet = package.Workbook.Worksheets.Add("報名資料");
        string[] headers = { "活動名稱", "課程名稱", "課程日期", "報名人員", "電話", "Email", "地址" };
        for (int x = 0; x < headers.Length; x++)
        {
            // EPPlus cells are 1-based, so row 1 holds the headers, with header x in column x+1.
            worksheet.Cells[1, x + 1].Value = headers[x];
        }
        for (int x = 0; x < list.Count; x++)
        {
            // Data starts at row 2; the null-conditional reads leave a cell empty where the left
            // join found no activity or session.
            worksheet.Cells[x + 2, 1].Value = list[x].Activity?.ActivityName;
            worksheet.Cells[x + 2, 2].Value = list[x].ActivitySetting?.ActivitySettingName;
            // The session date is written as yyyy/MM/dd text, not as a date cell.
            worksheet.Cells[x + 2, 3].Value = list[x].ActivitySetting?.ActivitySDate?.ToString("yyyy/MM/dd");
            worksheet.Cells[x + 2, 4].Value = list[x].ContactName;
            worksheet.Cells[x + 2, 5].Value = list[x].Phone;
            worksheet.Cells[x + 2, 6].Value = list[x].EMail;
            worksheet.Cells[x + 2, 7].Value = list[x].Address;
        }
        // The workbook is turned into bytes before the package is disposed at the end of the
        // method.
        return new ViewExportFile { FileName = "報名資料.xlsx", FileData = package.GetAsByteArray() };
    }
}
