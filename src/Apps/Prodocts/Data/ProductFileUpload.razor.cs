/*
 * Shows, adds, edits and removes the files linked to one product (Id) in a MudBlazor table,
 * limited to the file type currently chosen. ServerReload joins ProductFile rows to their
 * ResourceFiles to fill each row with title, alt, size and paths, ordered by SortBy. OpenFileDiag
 * links a file picked in FileDialog as a new row, SaveOne writes the edited row back to both
 * tables, and Delete removes one. Each of them, and FileTypeChanged, reloads the table afterwards,
 * and FileType is shared state that filters the reload and types new rows.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;
namespace BrabeTia.Admin.Apps.Prodocts.Data;

public partial class ProductFileUpload
{
    [Inject] private UserService _userService { get; set; } = null!;
    /// <summary>
    /// Builds short-lived contexts for the writes in OpenFileDiag, SaveOne and Delete, while the
    /// injected _context serves the reads.
    /// </summary>
    [Inject] private DbContextOptions<BrabeTiaContext> _dbOptions { get; set; } = null!;
    [Inject] IDialogService _dialogService { get; set; } = null!;
    [Inject] private BrabeTiaContext _context { get; set; } = null!;
    [Inject] private NavigationManager _navigation { get; set; } = null!;
    [Inject] private IOptionService _optionsService { get; set; } = null!;
    /// <summary>
    /// Every query filters on this product, and it becomes ProductId of inserted rows.
    /// </summary>
    [Parameter] public Guid Id { get; set; } = Guid.Empty;

    /// <summary>
    /// ReloadServerData on this table re-runs ServerReload with the current paging state.
    /// </summary>
    protected MudTable<ProductFile> table = null!;
    /// <summary>
    /// The row being edited; SaveOne reads its IsMain, SortBy, Title and Alt.
    /// </summary>
    protected ProductFile selectedData = null!;

    /// <summary>
    /// Starts at 0 until FileTypeChanged sets it.
    /// </summary>
    protected int FileType;

    protected async Task OpenFileDiag()
    {
        var dialogParameters = new DialogParameters();
        //透過參數控制如何選擇檔案
        dialogParameters["FileType"] = "file";
        dialogParameters["FromType"] = 1;
        
        var dialog = await _dialogService.Show<FileDialog>("選擇檔案", dialogParameters, new DialogOptions()
        {
            CloseButton = true,
        }).Result;
        if (!dialog.Canceled)
        {
            // The dialog returns a Folders item whose FolderId is stored as the row's
            // ResourceFilesId.
            var Folder = dialog.Data as Folders;
            using BrabeTiaContext context = new BrabeTiaContext(_dbOptions);
            // Copies the product's ProductKey onto the new row; with no matching product it is the
            // type's default.
            var ProKey = await _context.Product.Where(e => e.ProductId == Id).Select(e => e.ProductKey).FirstOrDefaultAsync();
            // Adds 10 to the current highest SortBy so a new row sorts after the existing ones,
            // leaving gaps for inserts between them; with no rows yet the query returns 0, giving
            // 10. The lookup looks at the files of the selected type.
            var SortBy = await _context.ProductFile.Where(e => e.ProductId == Id && e.FileType == FileType).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefaultAsync() + 10;
            // ProductFileKey is not set here, so it comes from the database or stays default.
            context.ProductFile.Add(new ProductFile()
            {
                ResourceFilesId = Folder!.FolderId,
                ProductId = Id,
                ProductFileId = Guid.NewGuid(),
                ProductKey = ProKey,
                FileType = FileType,
                SortBy = SortBy
            });
            await context.SaveChangesAsync();
        }
        // Runs whether or not the dialog was canceled.
        await table.ReloadServerData();
    }
    protected async Task<TableData<ProductFile>> ServerReload(TableState state, CancellationToken token)
    {
        // The inner join drops ProductFile rows whose ResourceFilesId has no ResourceFiles match;
        // the projection merges both sides into one ProductFile per row.
        return await _context.ProductFile.Where(e => e.FileType == FileType)
            .Join(_context.ResourceFiles, a => a.ResourceFilesId, b => b.ResourceFilesId, (a, b) => new { a, b })
            .Where(e => e.a.ProductId == Id)
            .OrderBy(e => e.a.SortBy)
            .Select(e => new ProductFile
            {
                SortBy = e.a.SortBy,
                Alt = e.b.Alt,
                Height = e.b.Height,
                LoadPath = e.b.LoadPath,
                ResourceFilesId = e.a.ResourceFilesId,
                Title = e.b.Title,
                Width = e.b.Width,
                Extenstion = e.b.Extenstion,
                PureFileName = e.b.PureFileName,
                PureLoadPath = e.b.PureLoadPath,
                IsMain = e.a.IsMain,
                ProductId = e.a.ProductId,
                ProductKey = e.a.ProductKey,
                ProductFileId = e.a.ProductFileId,
                ProductFileKey = e.a.ProductFileKey,
                FileType = e.a.FileType,
            }).ToMudTableDataAsync(state);

    }
    /// <summary>
    /// The Z.EntityFramework.Plus batch Update calls run as immediate SQL statements keyed by
    /// ProductFileKey and ResourceFilesId, not as tracked changes.
    /// </summary>
    protected async Task SaveOne(MouseEventArgs mouseEventArgs)
    {
        using BrabeTiaContext context = new BrabeTiaContext(_dbOptions);
        var user = _userService.getCurrentUser();
        //update productFile
        context.ProductFile.Where(e => e.ProductFileKey == selectedData.ProductFileKey)
            .Update(e => new ProductFile { IsMain = selectedData.IsMain, SortBy = selectedData.SortBy });

        //update resourceFiles
        context.ResourceFiles.Where(e => e.ResourceFilesId == selectedData.ResourceFilesId)
            .Update(e => new ResourceFiles { Title = selectedData.Title, Alt = selectedData.Alt });
        await context.SaveChangesAsync();

        await table.ReloadServerData();
    }
    protected void Delete(ProductFile data)
    {
        try
        {
            using BrabeTiaContext context = new BrabeTiaContext(_dbOptions);
            // Batch Delete runs immediately by ProductFileKey; any exception is logged and the
            // table still reloads in finally.
            context.ProductFile.Where(e => e.ProductFileKey == data.ProductFileKey).Delete();
            context.SaveChanges();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
        }
        finally
        {
            table.ReloadServerData();
        }
    }
    /// <summary>
    /// Called with the newly chosen file type.
    /// </summary>
    protected void FileTypeChanged(int data)
    {
        FileType = data;
        // ServerReload filters on FileType, so the field must be set before the reload.
        table.ReloadServerData();
    }
}
