using BrabeTia.Context;
using BrabeTia.Service.Commons.Interface;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

/// <summary>
/// The option lists the pages offer in selects and pagers.
/// </summary>
public partial class OptionsService : IOptionService
{
    readonly IDbContextFactory<BrabeTiaContext> _dbContextFactory;

    public OptionsService(IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    public int[] GetPageCount() => new[] { 10, 25, 50, 100 };
}
