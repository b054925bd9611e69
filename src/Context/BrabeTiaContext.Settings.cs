/*
 * Adds the help-text table ReportContent to BrabeTiaContext.
 */
using BrabeTia.Models.Core;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<ReportContent> ReportContent { get; set; }
}
