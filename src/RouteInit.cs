/*
 * Builds the admin menu as flat lists of Program records, creating new lists and objects on every
 * call. Top-level entries leave PProgramId unset. Each child's PProgramId equals the ProgramId of
 * a top-level entry in the same list, and that link is the only thing relating a child to its
 * group. Both methods read Common.Constants.EpaperEnable when they are called, so the e-paper
 * group 801 and its children appear only if the flag was set first. Insertion order does not
 * follow SortBy: groups and children are added in mixed order, so any display order must come from
 * SortBy.
 */
using System;
using System.Collections.Generic;
using BrabeTia.Models.Core;
using MudBlazor;

namespace BrabeTia.Admin
{
    public static class RouteInit
    {
        /// <summary>
        /// This list has 21 entries with the e-paper flag off and 24 with it on, which adds one
        /// group and two children.
        /// </summary>
        public static List<Program> GetPrograms()
        {
            var pData = new List<Program>();
            // Children below get ProgramIds just above their group's id: 502–508 under 501,
            // 203–209 under 201, 802–803 under 801, and 1902–1906 under 1901. Keep that pattern
            // when adding entries.
            pData.Add(new Program() { ProgramName = "首頁", ProgramUrl = "", Icon = Icons.Material.Outlined.Dashboard, ProgramId = 1, SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, ProgramHeaderText = "" });

            // A group header with no ProgramUrl. Its children are the seven entries below with
            // PProgramId 501.
            pData.Add(new Program() { ProgramName = "產品管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ProductionQuantityLimits, ProgramId = 501, SortBy = 7, IsActive = true, IsMenu = true, IsExpanded = false });
            // This group and its children 803 and 802 are guarded by the same flag check, so in
            // this method a child is never added without its parent.
            if (Common.Constants.EpaperEnable)
            {
                pData.Add(new Program() { ProgramName = "電子報模組", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Mail, ProgramId = 801, SortBy = 11, IsActive = true, IsMenu = true, IsExpanded = false });
            }
            pData.Add(new Program() { ProgramName = "全站設定與管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Settings, ProgramId = 201, SortBy = 13, IsActive = true, IsMenu = true, IsExpanded = false, ProgramUrl = "" });
            // Unlike the group headers around it, this top-level entry has its own ProgramUrl and
            // no children.
            pData.Add(new Program() { ProgramName = "帳號設定", ProgramHeaderText = "", Icon = Icons.Material.Outlined.AccountCircle, ProgramId = 1801, ProgramUrl = "/users", SortBy = 14, IsActive = true, IsMenu = true, IsExpanded = false });
            // SortBy 5 places this group between home (1) and products (7) when entries are
            // ordered by SortBy, even though it is added last among the top-level entries.
            pData.Add(new Program() { ProgramName = "活動/課程", ProgramHeaderText = "" ,Icon = Icons.Material.Outlined.Book, ProgramUrl = "", ProgramId = 1901, SortBy = 5, IsActive = true, IsMenu = true, IsExpanded = false });


            pData.Add(new Program() { ProgramName = "產品管理橫幅設定", ProgramHeaderText = "", ProgramId = 508, ProgramUrl = "productbannermanagement", SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "分類設定", ProgramHeaderText = "", ProgramUrl = "/productclass", ProgramId = 504, SortBy = 2, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            // Entries 505 and 503 have IsMenu false and no ProgramUrl, so they stay in the list
            // without being marked as menu entries. Each shares its SortBy with a menu sibling:
            // 504/505 both use 2 and 502/503 both use 3.
            pData.Add(new Program() { ProgramName = "分類檢視", ProgramHeaderText = "", ProgramId = 505, SortBy = 2, IsActive = true, IsMenu = false, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品項目", ProgramHeaderText = "", ProgramUrl = "/products", ProgramId = 502, SortBy = 3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品檢視", ProgramHeaderText = "", ProgramId = 503, SortBy = 3, IsActive = true, IsMenu = false, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品組合", ProgramHeaderText = "", ProgramId = 506, ProgramUrl = "/productcombint", SortBy = 4, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品分類標籤", ProgramHeaderText = "", ProgramId = 507, ProgramUrl = "/producttags", SortBy = 5, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });


            // This second check of the same flag adds the e-paper children only when their parent
            // 801 was also added above.
            if (Common.Constants.EpaperEnable)
            {
                pData.Add(new Program() { ProgramName = "派送作業", ProgramHeaderText = "", ProgramId = 803, ProgramUrl = "sendjob", SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 801 });
                pData.Add(new Program() { ProgramName = "電子報樣板", ProgramHeaderText = "", ProgramId = 802, ProgramUrl = "epapertemplate", SortBy = 2, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 801 });
            }
            // ProgramUrl strings are kept exactly as written. In this group, some values begin
            // with '/' and some do not.
            pData.Add(new Program() { ProgramName = "全站設定", ProgramHeaderText = "", ProgramId = 204, ProgramUrl = "/commonsetting", SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            pData.Add(new Program() { ProgramName = "縣市管理", ProgramHeaderText = "", ProgramId = 209, ProgramUrl = "cities", SortBy = 2, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            pData.Add(new Program() { ProgramName = "運費設定", ProgramHeaderText = "", ProgramId = 207, ProgramUrl = "shipsetting", SortBy = 3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            // The name 說明管理 is also used by 1905 under group 1901, which has a different URL.
            // Entries with the same name are told apart by ProgramId.
            pData.Add(new Program() { ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 203, ProgramUrl = "/contentsetting", SortBy = 4, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            // Children of 1901 use SortBy 2 to 5, leaving 1 free for the entry added at the end of
            // the list.
            pData.Add(new Program() { ProgramName = "活動管理", ProgramHeaderText = "", ProgramId = 1902, ProgramUrl = "/activitysetting", SortBy = 2, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 1901 });
            pData.Add(new Program() { ProgramName = "報名管理", ProgramHeaderText = "", ProgramId = 1903, ProgramUrl = "/signup", SortBy =3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 1901 });
            pData.Add(new Program() { ProgramName = "簽到管理", ProgramHeaderText = "", ProgramId = 1904, ProgramUrl = "/signin", SortBy = 4, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 1901 });
            pData.Add(new Program() { ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 1905, ProgramUrl = "/contentsetting/activitys", SortBy = 5, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 1901 });




            // 1906 is added last but has SortBy 1, the lowest in group 1901.
            pData.Add(new Program() { ProgramName = "課程活動設定", ProgramHeaderText = "", ProgramId = 1906, ProgramUrl = "/signup/setting", SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 1901 });



            // The list and its Program objects are new on each call, so a caller can change them
            // without affecting later calls.
            return pData;
        }

        /// <summary>
        /// 選單維護以此為示範
        /// </summary>
        public static List<Program> GetProgramsOrigin()
        {
            // This list has the same structure as GetPrograms but holds a different set of
            // entries: 17 with the e-paper flag off and 20 with it on. It adds groups 701 and 601,
            // places 202 at /users under group 201, and uses different SortBy values.
            var pData = new List<Program>();

            // Here home uses ProgramUrl /Admin/Index and SortBy 99, while group 201 uses SortBy 0,
            // so group 201 comes before home when ordered by SortBy.
            pData.Add(new Program() { ProgramName = "首頁", ProgramUrl = "/Admin/Index", Icon = Icons.Material.Outlined.Dashboard, ProgramId = 1, SortBy = 99, IsActive = true, IsMenu = true, IsExpanded = false, ProgramHeaderText = "" });
            pData.Add(new Program() { ProgramName = "管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Settings, ProgramId = 201, SortBy = 0, IsActive = true, IsMenu = true, IsExpanded = false, ProgramUrl = "" });
            // 701 is a top-level entry with its own URL and no children.
            pData.Add(new Program() { ProgramName = "客戶管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ManageAccounts, ProgramId = 701, ProgramUrl = "/customer", SortBy = 10, IsActive = true, IsMenu = true, IsExpanded = false });
            pData.Add(new Program() { ProgramName = "產品管理", ProgramHeaderText = "", Icon = Icons.Material.Outlined.ProductionQuantityLimits, ProgramId = 501, ProgramUrl = "/products", SortBy = 50, IsActive = true, IsMenu = true, IsExpanded = false });
            if (Common.Constants.EpaperEnable)
            {
                pData.Add(new Program() { ProgramName = "電子報模組", ProgramHeaderText = "", Icon = Icons.Material.Outlined.Mail, ProgramId = 801, SortBy = 53, IsActive = true, IsMenu = true, IsExpanded = false });
            }
            // Group 601 is added without any children in this list.
            pData.Add(new Program() { ProgramName = "訂單模組", ProgramHeaderText = "", Icon = Icons.Material.Outlined.FileCopy, ProgramId = 601, SortBy = 52, IsActive = true, IsMenu = true, IsExpanded = false });

            pData.Add(new Program() { ProgramName = "後台人員管理", ProgramHeaderText = "", ProgramId = 202, ProgramUrl = "/users", SortBy = 3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            pData.Add(new Program() { ProgramName = "說明管理", ProgramHeaderText = "", ProgramId = 203, ProgramUrl = "/contentsetting", SortBy = 4, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            pData.Add(new Program() { ProgramName = "全站設定", ProgramHeaderText = "", ProgramId = 204, ProgramUrl = "/systemsetting", SortBy = 7, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            // 207 shares SortBy 4 with 203, and 209 shares SortBy 3 with 202, so these ties leave
            // the order within group 201 undetermined by SortBy alone.
            pData.Add(new Program() { ProgramName = "運費設定", ProgramHeaderText = "", ProgramId = 207, ProgramUrl = "shipsetting", SortBy = 4, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            pData.Add(new Program() { ProgramName = "縣市管理", ProgramHeaderText = "", ProgramId = 209, ProgramUrl = "cities", SortBy = 3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 201 });
            // 502 has the same ProgramUrl /products as its parent 501. Entry 508, added last in
            // this group, shares SortBy 1 with 502.
            pData.Add(new Program() { ProgramName = "產品列表", ProgramHeaderText = "", ProgramUrl = "/products", ProgramId = 502, SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品檢視", ProgramHeaderText = "", ProgramId = 503, SortBy = 2, IsActive = true, IsMenu = false, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "分類設定", ProgramHeaderText = "", ProgramUrl = "/productclass", ProgramId = 504, SortBy = 3, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "分類檢視", ProgramHeaderText = "", ProgramId = 505, SortBy = 4, IsActive = true, IsMenu = false, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品組合", ProgramHeaderText = "", ProgramId = 506, ProgramUrl = "/productcombint", SortBy = 5, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品分類標籤", ProgramHeaderText = "", ProgramId = 507, ProgramUrl = "/producttags", SortBy = 6, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            pData.Add(new Program() { ProgramName = "產品管理橫幅設定", ProgramHeaderText = "", ProgramId = 508, ProgramUrl = "productbannermanagement", SortBy = 1, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 501 });
            // 803 has SortBy 98 and 802 has 99, so 803 comes first by SortBy even though 802 is
            // added first.
            if (Common.Constants.EpaperEnable)
            {
                pData.Add(new Program() { ProgramName = "電子報樣板", ProgramHeaderText = "", ProgramId = 802, ProgramUrl = "epapertemplate", SortBy = 99, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 801 });
                pData.Add(new Program() { ProgramName = "派送作業", ProgramHeaderText = "", ProgramId = 803, ProgramUrl = "sendjob", SortBy = 98, IsActive = true, IsMenu = true, IsExpanded = false, PProgramId = 801 });
            }


            return pData;
        }
    }
}
