/*
 * Plain holder of the ECPay fields, with no logic: separate store codes, HashKey/HashIV pairs and
 * addresses for payment, logistics and e-invoice, plus the 寄件人 fields.
 */
namespace BrabeTia.Models.Core;

/// <summary>
/// The ECPay (綠界) payment, logistics and e-invoice accounts and addresses (part of AppSetting).
/// </summary>
public class ECPaySetting
{
    public bool IsOpenCancelPay { get; set; }
    /// <summary>
    /// The payment group: its store code, HashKey and HashIV are kept apart from the logistics and
    /// invoice pairs below.
    /// </summary>
    public string 金流商店代號 { get; set; }
    public string 商家信用卡檢查碼 { get; set; }
    public string 綠界電子金流HashKey { get; set; }
    public string 綠界電子金流HashIV { get; set; }
    public string PayUrl { get; set; }
    public string CreditDetail { get; set; }
    public string DoAction { get; set; }
    /// <summary>
    /// The logistics group, with its own store code, key pair and print addresses.
    /// </summary>
    public string 商店代號 { get; set; }
    public string 綠界物流HashKey { get; set; }
    public string 綠界物流HashIV { get; set; }
    public string LogisticsUrl { get; set; }
    public string 綠界物流單列印網址 { get; set; }
    public string 綠界物流單列印網址C2C711 { get; set; }
    public string 綠界物流單列印網址C2CFA { get; set; }
    public string 寄件人姓名 { get; set; }
    public string 寄件人電話 { get; set; }
    public string 寄件人手機 { get; set; }
    public string 寄件人郵遞區號 { get; set; }
    public string 寄件人地址 { get; set; }
    /// <summary>The home-delivery pickup time slot, a key of IOptionService.GetSchPicUp().</summary>
    public int ScheduledPickupTime { get; set; }
    /// <summary>
    /// The e-invoice group, again with its own store code and key pair.
    /// </summary>
    public string 發票商店代號 { get; set; }
    public string 綠界電子發票HashKey { get; set; }
    public string 綠界電子發票HashIV { get; set; }
    public string InvoiceUrl { get; set; }
    public string InvoiceInfotUrl { get; set; }
}
