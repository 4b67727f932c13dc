/*
 * Keeps invoices, items, the tax configuration, payment types, users, settings, the licence and
 * measurement units in one SQLite file through EF Core. Every public method passes a lambda to
 * Run, which creates a fresh EsirDbContext and awaits the work before disposing the context. For
 * that reason each query is materialised inside its lambda. Other calls rely on InitializeAsync
 * having created the schema. An invoice is written in two steps: SaveInvoice stores the unsigned
 * invoice and returns its id, and UpdateInvoice later writes the device's answer onto that id.
 * Shared helpers supply the invoice graph loading (WithGraph), the day-range filter (InDays) and
 * the user mapping (ToDto).
 */
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Api.Taxes;
using Esir.Api.User;
using Esir.Core;
using Esir.Core.Licencing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using StoredSettings = Esir.Core.Models.EsirSettings;

namespace Esir.Persistence.SQLite;

/// <summary>
/// IEsirPersistenceService on one SQLite file. It is held by singletons and called by concurrent
/// requests, so every call works on its own DbContext. Database errors come out as
/// EsirPersistenceOperationFailedException; "not found" gives null, 0 or false.
/// </summary>
public class EsirSQLitePersistenceService : IEsirPersistenceService
{
    /// <summary>
    /// The file name placed inside the configured or default folder.
    /// </summary>
    public const string DatabaseFileName = "esir.db";

    /// <summary>
    /// Built once from DatabasePath; each call's context, the health check and the backup source
    /// all open this string.
    /// </summary>
    private readonly string _ConnectionString;
    private readonly ILogger<EsirSQLitePersistenceService> _Logger;
    /// <summary>
    /// Makes a second Dispose do nothing.
    /// </summary>
    private bool _Disposed;

    /// <summary>
    /// DBPath from appsettings.json names the folder, empty means the default folder. A changed
    /// DBPath takes effect on the next start.
    /// </summary>
    public EsirSQLitePersistenceService(IEsirAppSettingsService appSettingsService, IEsirPathProvider pathProvider,
        ILogger<EsirSQLitePersistenceService> logger)
    {
        // A missing settings object or a blank DBPath both fall back to the default folder.
        var folder = appSettingsService.LoadSettings()?.DBPath;
        if (string.IsNullOrWhiteSpace(folder))
        {
            folder = pathProvider.DefaultAbsoluteDatabasePath;
        }
        // If DBPath is absolute, Path.Combine keeps it as given; a relative folder is resolved
        // against the process's current directory when the file is opened.
        DatabasePath = Path.Combine(folder, DatabaseFileName);
        // The builder escapes the path, so spaces or semicolons in the folder cannot break the
        // connection string.
        _ConnectionString = new SqliteConnectionStringBuilder { DataSource = DatabasePath }.ToString();
        _Logger = logger;
    }

    /// <summary>
    /// The full file path; BackupDatabase compares its target against it.
    /// </summary>
    public string DatabasePath { get; }

    /// <summary>
    /// Creates the folder and the schema, then seeds what nothing else can create, each only into
    /// an empty table: the admin user (admin/admin), the settings row with the model's defaults,
    /// one payment type per PaymentType value and the unit "kom". Tax rates come from the device.
    /// </summary>
    public async Task InitializeAsync()
    {
        // SQLite creates the file on open but not the folders above it, so the folder is made
        // first.
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!);
        await Run(async db =>
        {
            // Creates the schema only when the database has no tables yet; an existing file is
            // left as it is.
            await db.Database.EnsureCreatedAsync();
            // WAL mode is stored in the file itself, so readers can keep reading while a write is
            // in progress, including readers on other contexts.
            await db.Database.ExecuteSqlRawAsync("PRAGMA journal_mode=WAL;");

            if (!await db.Users.AnyAsync())
            {
                // The password is stored as the upper-case hex of an MD5 digest, the same form
                // GetUser returns for the caller to compare.
                db.Users.Add(new Models.EsirUser
                {
                    Username = "admin",
                    Password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("admin"))),
                    Name = "Administrator",
                    OperatorCode = "admin",
                    Active = true,
                    Role = "admin"
                });
            }
            if (!await db.Settings.AnyAsync())
            {
                // The settings row starts with the model's defaults, and its Id comes from the
                // shadow key.
                db.Settings.Add(new StoredSettings());
            }
            if (!await db.PaymentTypes.AnyAsync())
            {
                foreach (var type in Enum.GetValues<PaymentType>())
                {
                    // PaymentId is the enum value written as invariant decimal text, and FiskalId
                    // is the same number kept as an integer.
                    db.PaymentTypes.Add(new Models.EsirPaymentTypeRecord
                    {
                        PaymentId = ((int)type).ToString(CultureInfo.InvariantCulture),
                        Name = new PaymentTypeEnumWrapper(type).PaymentTypeText,
                        FiskalId = (int)type
                    });
                }
            }
            if (!await db.MeasurementUnits.AnyAsync())
            {
                db.MeasurementUnits.Add(new Models.EsirMeasurementUnit { Code = "kom", Description = "kom" });
            }
            // One save writes all the seeded rows together; on a database that already has its
            // data nothing was added, so nothing is written.
            await db.SaveChangesAsync();
        });
    }

    #region Settings, health, backup

    public Task<StoredSettings> GetSettingsAsync() => Run(async db =>
    {
        // The row with the lowest Id wins. On an empty table, callers get a defaults object, not
        // null.
        return await db.Settings.AsNoTracking().OrderBy(x => EF.Property<int>(x, "Id")).FirstOrDefaultAsync() ?? new StoredSettings();
    });

    /// <summary>
    /// Overwrites every column of the one settings row.
    /// </summary>
    public Task UpdateSettings(StoredSettings settings) => Run(async db =>
    {
        // The row is tracked here, unlike the read above, so that SetValues can mark its changes
        // for saving.
        var row = await db.Settings.OrderBy(x => EF.Property<int>(x, "Id")).FirstOrDefaultAsync();
        if (row == null)
        {
            db.Settings.Add(settings);
        }
        else
        {
            // Copies each property of settings onto the tracked row. Because Id is a shadow
            // property, the key stays as it is, and a null string in settings writes NULL.
            db.Entry(row).CurrentValues.SetValues(settings);
        }
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// "ok" when healthy, otherwise the problems SQLite lists or the error message.
    /// </summary>
    public async Task<string> HealthCheck(bool fullCheck = false)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder(_ConnectionString) { Mode = SqliteOpenMode.ReadWrite };
            await using var connection = new SqliteConnection(builder.ToString());
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = fullCheck ? "PRAGMA integrity_check;" : "PRAGMA quick_check;";
            var lines = new List<string>();
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                lines.Add(reader.GetString(0));
            }
            return string.Join(Environment.NewLine, lines);
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Online copy of the database into the file backupDataSource; false on failure.
    /// </summary>
    public async Task<bool> BackupDatabase(string backupDataSource)
    {
        try
        {
            var target = Path.GetFullPath(backupDataSource);
            if (target == Path.GetFullPath(DatabasePath))
            {
                throw new ArgumentException("The backup cannot overwrite the database itself.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            await using var source = new SqliteConnection(_ConnectionString);
            await using var destination = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = target, Pooling = false }.ToString());
            await source.OpenAsync();
            await destination.OpenAsync();
            source.BackupDatabase(destination);
            return true;
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex, "Database backup to {Target} failed", backupDataSource);
            return false;
        }
    }

    #endregion

    #region Items

    public Task AddItem(Esir.Api.EsirItem esirItem) => Run(async db =>
    {
        // Id is set to 0 so SQLite assigns a new key even when the caller's object still carries
        // one.
        var entity = Mapper.Map(esirItem);
        entity.Id = 0;
        db.Items.Add(entity);
        await db.SaveChangesAsync();
    });

    public Task RemoveItem(int id) => Run(db => db.Items.Where(x => x.Id == id).ExecuteDeleteAsync());

    public Task UpdateItem(Esir.Api.EsirItem esirItem) => Run(async db =>
    {
        // Update marks every column as modified. With Id 0, EF treats the entity as new and
        // inserts it. When an Id is set but has no row, SaveChanges fails with a concurrency
        // DbUpdateException, and Run wraps it.
        db.Items.Update(Mapper.Map(esirItem));
        await db.SaveChangesAsync();
    });

    public Task DeleteItems(IEnumerable<string> itemCodes) => Run(async db =>
    {
        // With null or an empty list, no statement runs. An item whose Code is NULL never matches
        // the IN list.
        var codes = itemCodes?.ToList();
        if (codes is { Count: > 0 })
        {
            // Deletes in SQL without loading the rows; the count of deleted rows is discarded.
            await db.Items.Where(x => codes.Contains(x.Code!)).ExecuteDeleteAsync();
        }
    });

    /// <summary>
    /// Empties the Items table in one statement.
    /// </summary>
    public Task DeleteAllItems() => Run(db => db.Items.ExecuteDeleteAsync());

    public Task<Esir.Api.EsirItem> GetItemById(int id) =>
        Run(async db => Mapper.Map(await db.Items.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id)));

    /// <summary>
    /// A null code returns without querying. When several items share a code, the one with the
    /// lowest Id is returned.
    /// </summary>
    public Task<Esir.Api.EsirItem> GetItemByCode(string code) => Run(async db => code == null
        ? null
        : Mapper.Map(await db.Items.AsNoTracking().Where(x => x.Code == code).OrderBy(x => x.Id).FirstOrDefaultAsync()));

    /// <summary>
    /// As for the code lookup: null returns at once, and among duplicates the lowest Id wins.
    /// </summary>
    public Task<Esir.Api.EsirItem> GetItemByExternalId(string externalId) => Run(async db => externalId == null
        ? null
        : Mapper.Map(await db.Items.AsNoTracking().Where(x => x.ExternalId == externalId).OrderBy(x => x.Id).FirstOrDefaultAsync()));

    public Task<List<EsirItemGrid>> GetAllItems() =>
        Run(async db => Mapper.Map(await db.Items.AsNoTracking().OrderBy(x => x.Id).ToListAsync())!.ToList());

    #endregion

    #region Tax rates

    /// <summary>
    /// Replaces the whole stored configuration with the given groups in one transaction.
    /// </summary>
    public Task UpdateTaxRateGroups(IEnumerable<Esir.Api.Taxes.EsirTaxRateGroup> taxRateGroups) => Run(async db =>
    {
        // If any insert fails, the transaction is disposed without a commit, the deletes roll back
        // and the old configuration remains.
        await using var transaction = await db.Database.BeginTransactionAsync();
        // Children are deleted before their parents, so no delete relies on cascading and no row
        // is left pointing at a deleted parent.
        await db.TaxRates.ExecuteDeleteAsync();
        await db.TaxCategories.ExecuteDeleteAsync();
        await db.TaxRateGroups.ExecuteDeleteAsync();
        // A null category or rate list on input becomes an empty one, so a group can be stored
        // with no categories.
        foreach (var group in taxRateGroups)
        {
            db.TaxRateGroups.Add(new Models.EsirTaxRateGroup
            {
                GroupId = group.GroupId,
                ValidFrom = group.ValidFrom,
                TaxCategories = (group.TaxCategories ?? []).Select(c => new Models.EsirTaxCategory
                {
                    CategoryId = c.CategoryId,
                    Name = c.Name,
                    Type = c.Type,
                    OrderId = c.OrderId,
                    TaxRates = (c.TaxRates ?? []).Select(r => new Models.EsirTaxRate { RateId = r.RateId, Label = r.Label, Rate = r.Rate }).ToList()
                }).ToList()
            });
        }
        await db.SaveChangesAsync();
        await transaction.CommitAsync();
    });

    /// <summary>
    /// Newest ValidFrom first, categories by OrderId, rates by RateId; empty when nothing is stored.
    /// </summary>
    public Task<IEnumerable<Esir.Api.Taxes.EsirTaxRateGroup>> GetTaxRateConfiguration() => Run(async db =>
    {
        // Ties on ValidFrom fall to the lowest Id, the same order GetCurrentTaxRatesLabels uses to
        // pick the current group, so both agree on which group comes first.
        var groups = await db.TaxRateGroups.AsNoTracking()
            .Include(x => x.TaxCategories).ThenInclude(x => x.TaxRates)
            .OrderByDescending(x => x.ValidFrom).ThenBy(x => x.Id)
            .ToListAsync();
        return groups.Select(g => new Esir.Api.Taxes.EsirTaxRateGroup
        {
            GroupId = g.GroupId,
            ValidFrom = g.ValidFrom,
            TaxCategories = g.TaxCategories.OrderBy(c => c.OrderId).ThenBy(c => c.Id).Select(c => new Esir.Api.Taxes.EsirTaxCategory
            {
                CategoryId = c.CategoryId,
                Name = c.Name,
                Type = c.Type,
                OrderId = c.OrderId,
                TaxRates = c.TaxRates.OrderBy(r => r.RateId).Select(r => new Esir.Api.Taxes.EsirTaxRate { RateId = r.RateId, Label = r.Label, Rate = r.Rate }).ToArray()
            }).ToArray()
        }).ToList().AsEnumerable();
    });

    /// <summary>
    /// The labels of the group with the latest ValidFrom, as GetCurrentTaxRates takes it; empty
    /// when no group is stored.
    /// </summary>
    public Task<List<string>> GetCurrentTaxRatesLabels() => Run(async db =>
    {
        // The cast to int? makes an empty table give null. Without it FirstOrDefault would give 0,
        // which reads like a real id.
        var current = await db.TaxRateGroups.AsNoTracking().OrderByDescending(x => x.ValidFrom).ThenBy(x => x.Id).Select(x => (int?)x.Id).FirstOrDefaultAsync();
        if (current == null)
        {
            return new List<string>();
        }
        // Labels of rates whose category belongs to the current group. Duplicates across
        // categories are removed, and the result has no set order.
        return await db.TaxRates.AsNoTracking()
            .Where(r => db.TaxCategories.Any(c => c.Id == r.TaxCategoryId && c.TaxRateGroupId == current))
            .Select(r => r.Label!).Distinct().ToListAsync();
    });

    #endregion

    #region Payment types

    public Task AddPaymentType(Esir.Api.EsirPaymentType type) => Run(async db =>
    {
        // The record's own Id is generated by the database; PaymentId and FiskalId are stored as
        // given.
        db.PaymentTypes.Add(new Models.EsirPaymentTypeRecord { PaymentId = type.PaymentId, Name = type.Name, FiskalId = type.FiskalId });
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// An unknown id deletes nothing and raises no error.
    /// </summary>
    public Task DeletePaymentType(int paymentTypeId) => Run(db => db.PaymentTypes.Where(x => x.Id == paymentTypeId).ExecuteDeleteAsync());

    /// <summary>
    /// One UPDATE statement. If no row has that Id, nothing changes and no error is raised.
    /// </summary>
    public Task UpdatePaymentType(Esir.Api.EsirPaymentType paymentType) => Run(db => db.PaymentTypes.Where(x => x.Id == paymentType.Id)
        .ExecuteUpdateAsync(s => s.SetProperty(x => x.PaymentId, paymentType.PaymentId)
            .SetProperty(x => x.Name, paymentType.Name)
            .SetProperty(x => x.FiskalId, paymentType.FiskalId)));

    /// <summary>
    /// Value stays null: the payment dialog adds a payment for every type whose Value is set.
    /// </summary>
    public Task<List<Esir.Api.EsirPaymentType>> GetAllPaymentTypes() => Run(db => db.PaymentTypes.AsNoTracking().OrderBy(x => x.Id)
        .Select(x => new Esir.Api.EsirPaymentType { Id = x.Id, PaymentId = x.PaymentId, Name = x.Name, FiskalId = x.FiskalId })
        .ToListAsync());

    #endregion

    #region Invoices

    /// <summary>
    /// Stores the invoice with its items, labels and payments (the amounts the buyer handed over)
    /// before it is signed; the device's fields stay NULL until UpdateInvoice.
    /// </summary>
    public Task<int> SaveInvoice(Esir.Core.EsirInvoice invoice, string sdcRequest) => Run(async db =>
    {
        // The invoice is stored before any device call; the returned Id is what UpdateInvoice
        // needs later to find the row.
        var entity = Mapper.Map(invoice);
        entity.SdcRequest = sdcRequest;
        // Items and payments must not be null here, while a null TaxItems is allowed. Each label
        // becomes its own row under its item.
        entity.Items = invoice.Items.Select(i => new Models.EsirInvoiceItem
        {
            Gtin = i.Gtin,
            Name = i.Name,
            Code = i.Code,
            UnitPrice = i.UnitPrice,
            MeasurementUnit = i.MeasurementUnit,
            Quantity = i.Quantity,
            TotalAmount = i.TotalAmount,
            Labels = i.Labels.Select(l => new Models.EsirInvoiceItemLabel { Label = l.Label }).ToList()
        }).ToList();
        entity.Payments = invoice.Payment.Select(p => new Models.EsirInvoicePayment { PaymentType = p.PaymentType, Amount = p.Amount }).ToList();
        entity.Taxes = (invoice.TaxItems ?? []).Select(t => new Models.EsirInvoiceTax
        {
            TaxLabel = t.Label,
            TaxCategoryName = t.CategoryName,
            TaxCategoryType = t.CategoryType,
            TaxRate = t.Rate,
            TaxAmount = t.Amount
        }).ToList();
        db.Invoices.Add(entity);
        // One save inserts the invoice and all its child rows, after which the generated keys are
        // filled in.
        await db.SaveChangesAsync();
        return entity.Id;
    });

    /// <summary>
    /// Writes the device's answer onto the stored invoice and replaces its taxes; items and
    /// payments stay. Running it again gives the same row. False when no invoice has that id.
    /// </summary>
    public Task<bool> UpdateInvoice(int invoiceId, IssueInvoiceResponse response, SignInvoiceResponse sdcResponse) => Run(async db =>
    {
        // Taxes are loaded with the invoice so that Clear acts on the stored rows. Without the
        // Include the collection would be empty, and the old taxes would stay beside the new ones.
        var invoice = await db.Invoices.Include(x => x.Taxes).FirstOrDefaultAsync(x => x.Id == invoiceId);
        if (invoice == null)
        {
            return false;
        }
        invoice.RequestedBy = response.RequestedBy!;
        invoice.SignedBy = response.SignedBy!;
        invoice.SdcDateTime = response.SdcDateTime!;
        invoice.InvoiceCounterExtension = response.InvoiceCounterExtension;
        invoice.TotalCounter = response.TotalCounter;
        invoice.TransactionTypeCounter = response.TransactionTypeCounter;
        invoice.TotalAmount = response.TotalAmount;
        invoice.VerificationUrl = response.VerificationUrl!;
        invoice.Tin = response.Tin!;
        invoice.LocationName = response.LocationName!;
        invoice.Address = response.Address!;
        invoice.City = response.City!;
        invoice.OrganizationName = response.OrganizationName!;
        // The device's tax breakdown replaces the one sent in the request.
        invoice.Taxes.Clear();
        invoice.Taxes.AddRange((response.TaxItems ?? []).Select(t => new Models.EsirInvoiceTax
        {
            TaxLabel = t.Label,
            TaxCategoryName = t.CategoryName,
            TaxCategoryType = t.CategoryType,
            TaxRate = t.Rate,
            TaxAmount = t.Amount
        }));
        // The device's full answer is kept as JSON beside the request text stored by SaveInvoice.
        invoice.SdcResponse = EsirJsonSerializer.Serialize(sdcResponse);
        await db.SaveChangesAsync();
        return true;
    });

    /// <summary>
    /// The caller's request id may repeat across retries; the newest invoice is returned.
    /// </summary>
    public Task<Esir.Core.EsirInvoice> GetInvoiceByExternalRequestId(string externalRequestId) => Run(async db =>
        Mapper.Map(await WithGraph(db).Where(x => x.ExternalRequestId == externalRequestId).OrderByDescending(x => x.Id).FirstOrDefaultAsync()));

    /// <summary>
    /// Matches the internal RequestId (the GUID sent to the device), whatever the parameter name
    /// says.
    /// </summary>
    public Task<Esir.Core.EsirInvoice> GetInvoiceByRequestId(string externalRequestId) => Run(async db =>
        Mapper.Map(await WithGraph(db).Where(x => x.RequestId == externalRequestId).OrderByDescending(x => x.Id).FirstOrDefaultAsync()));

    /// <summary>
    /// Loads the full graph for a single invoice, not a list.
    /// </summary>
    public Task<Esir.Core.EsirInvoice> GetEsirInvoice(int invoiceId) => Run(async db =>
        Mapper.Map(await WithGraph(db).Where(x => x.Id == invoiceId).FirstOrDefaultAsync()));

    /// <summary>
    /// The number is RequestedBy-SignedBy-TotalCounter; one that does not split that way gives null.
    /// </summary>
    public Task<Esir.Core.EsirInvoice> GetEsirInvoiceByInvoiceNumber(string invoiceNumber) => Run(async db =>
    {
        // Example: "AB-CD-42" gives RequestedBy "AB", SignedBy "CD" and TotalCounter 42. A part
        // holding its own hyphen makes more than three parts and gives null.
        var parts = invoiceNumber?.Split('-');
        // NumberStyles.None rejects signs, spaces and separators, so "+42" or " 42" gives null.
        if (parts is not { Length: 3 } || !uint.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var totalCounter))
        {
            return null;
        }
        var requestedBy = parts[0];
        var signedBy = parts[1];
        // When the same number appears on several rows, the newest (highest Id) is returned.
        return Mapper.Map(await WithGraph(db)
            .Where(x => x.SignedBy == signedBy && x.TotalCounter == totalCounter && x.RequestedBy == requestedBy)
            .OrderByDescending(x => x.Id).FirstOrDefaultAsync());
    });

    /// <summary>
    /// Invoices of the days from date to dateTo, oldest first. fiscalOnly keeps signed Normal and
    /// Advance invoices; cashier is the operator code.
    /// </summary>
    public Task<List<Esir.Core.EsirInvoice>> GetEsirInvoices(DateTime? date, DateTime? dateTo, string cashier, bool fiscalOnly = true) => Run(async db =>
    {
        // InDays filters on the signing day, or on Created for an invoice that is not yet signed.
        var query = InDays(WithGraph(db), date, dateTo);
        if (!string.IsNullOrEmpty(cashier))
        {
            query = query.Where(x => x.Cashier == cashier);
        }
        if (fiscalOnly)
        {
            // Only signed invoices pass, so refunds count only when they are of the Normal or
            // Advance type.
            query = query.Where(x => x.SdcDateTime != null && (x.InvoiceType == InvoiceType.Normal || x.InvoiceType == InvoiceType.Advance));
        }
        // Ordered by the signing time as text, then by Id. With fiscalOnly false, unsigned
        // invoices have NULL there, and SQLite sorts them first.
        Mapper.Map(await query.OrderBy(x => x.SdcDateTime).ThenBy(x => x.Id).ToListAsync(), out var invoices);
        return invoices!;
    });

    /// <summary>
    /// Newest first. ShowDefective lists only the unsigned invoices, otherwise only signed ones
    /// are listed.
    /// </summary>
    public Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters) => Run(async db =>
    {
        // Only payments are loaded, since the list view needs payment types and amounts but not
        // items or taxes.
        var query = InDays(db.Invoices.AsNoTracking().Include(x => x.Payments.OrderBy(p => p.Id)), filters.SdcTimeFrom, filters.SdcTimeTo);
        query = filters.ShowDefective ? query.Where(x => x.SdcDateTime == null) : query.Where(x => x.SdcDateTime != null);
        if (filters.TransactionType.HasValue)
        {
            query = query.Where(x => x.TransactionType == filters.TransactionType.Value);
        }
        if (filters.PaymentType.HasValue)
        {
            query = query.Where(x => x.Payments.Any(p => p.PaymentType == filters.PaymentType.Value));
        }
        // Entries that are null are dropped first. A list holding only nulls leaves types empty,
        // and then no invoice matches.
        if (filters.InvoiceType is { Count: > 0 })
        {
            var types = filters.InvoiceType.Where(t => t.HasValue).Select(t => t!.Value).ToList();
            query = query.Where(x => types.Contains(x.InvoiceType));
        }
        if (!string.IsNullOrWhiteSpace(filters.InvoiceNumber))
        {
            // Both sides are upper-cased, and any part of the number matches: "ab-cd-4" finds
            // "AB-CD-42" and "AB-CD-407".
            var number = filters.InvoiceNumber.Trim().ToUpperInvariant();
            // The number is assembled in SQL from its three columns, because InvoiceNumber is not
            // a stored column.
            query = query.Where(x => (x.RequestedBy + "-" + x.SignedBy + "-" + x.TotalCounter.ToString()).ToUpper().Contains(number));
        }
        if (!string.IsNullOrWhiteSpace(filters.BuyerTin))
        {
            var tin = filters.BuyerTin.Trim();
            // A partial buyer id matches. Invoices without a buyer id never match.
            query = query.Where(x => x.BuyerId!.Contains(tin));
        }
        if (!string.IsNullOrEmpty(filters.Cashier))
        {
            // The cashier must match exactly, as in GetEsirInvoices.
            query = query.Where(x => x.Cashier == filters.Cashier);
        }
        return Mapper.Map(await query.OrderByDescending(x => x.Id).ToListAsync())!.ToList();
    });

    /// <summary>
    /// One row per line of the signed Normal invoices of the days, refunds with their own
    /// TransactionType; the caller groups and nets them.
    /// </summary>
    public Task<List<ReportItem>> GetPeriodicItemsReport(PeriodicDate periodicDate) => Run(db =>
        db.InvoiceItems.AsNoTracking()
            .Join(InDays(db.Invoices.AsNoTracking(), periodicDate.DateFrom, periodicDate.DateTo)
                    .Where(x => x.SdcDateTime != null && x.InvoiceType == InvoiceType.Normal),
                i => i.InvoiceId, x => x.Id, (i, x) => new ReportItem
                {
                    Code = i.Code,
                    Name = i.Name,
                    UnitPrice = i.UnitPrice,
                    Quantity = i.Quantity,
                    TotalAmount = i.TotalAmount,
                    TransactionType = x.TransactionType
                })
            .ToListAsync());

    /// <summary>
    /// One row per label of each line, with the line's row id as Id; a line with no label gives
    /// one row with Label null.
    /// </summary>
    public Task<List<EsirItemGrid>> GetInvoiceItems(int invoiceId) => Run(async db =>
    {
        // Labels are loaded in insertion order so each line's label rows come out in the order
        // they were stored.
        var items = await db.InvoiceItems.AsNoTracking().Include(x => x.Labels.OrderBy(l => l.Id))
            .Where(x => x.InvoiceId == invoiceId).OrderBy(x => x.Id).ToListAsync();
        // The row id repeats once per label. A line with labels A and B gives two rows with the
        // same Id, so Id is not unique in this list.
        return items.SelectMany(i => (i.Labels.Count == 0 ? [null] : i.Labels).Select(l => new EsirItemGrid
        {
            Id = i.Id,
            InvoiceId = i.InvoiceId,
            Gtin = i.Gtin,
            Name = i.Name,
            Code = i.Code,
            MeasurementUnit = i.MeasurementUnit,
            Quantity = i.Quantity,
            UnitPrice = i.UnitPrice,
            TotalAmount = i.TotalAmount,
            Label = l?.Label
        })).ToList();
    });

    /// <summary>
    /// The rows are loaded before the mapping, so each payment's name text is built in memory.
    /// </summary>
    public Task<List<IssuePaymentTypesGrid>> GetInvoicePaymentTypes(int invoiceId) => Run(async db =>
        (await db.InvoicePayments.AsNoTracking().Where(x => x.InvoiceId == invoiceId).OrderBy(x => x.Id).ToListAsync())
            .Select(p => new IssuePaymentTypesGrid
            {
                PaymentType = (int)p.PaymentType,
                Amount = p.Amount,
                Name = new PaymentTypeEnumWrapper(p.PaymentType).PaymentTypeText
            }).ToList());

    /// <summary>
    /// The projection runs in SQL, so only the mapped columns are read.
    /// </summary>
    public Task<List<IssueTaxRatesGrid>> GetInvoiceTaxRates(int invoiceId) => Run(db =>
        db.InvoiceTaxes.AsNoTracking().Where(x => x.InvoiceId == invoiceId).OrderBy(x => x.Id)
            .Select(t => new IssueTaxRatesGrid
            {
                Id = t.Id,
                TaxLabel = t.TaxLabel,
                TaxCategoryName = t.TaxCategoryName,
                TaxRate = t.TaxRate,
                TaxAmount = t.TaxAmount,
                TaxCategoryType = t.TaxCategoryType
            }).ToListAsync());

    /// <summary>
    /// The amount already spent from the voucher: the totals of the signed Normal sales that
    /// reference it. 0 when there are none.
    /// </summary>
    public Task<decimal> GetVoucherRemainingAmount(string invoiceNumber) => Run(async db =>
    {
        // Null or empty gives 0 without a query.
        if (string.IsNullOrEmpty(invoiceNumber))
        {
            return 0m;
        }
        // Returns and other invoice types are left out, so the sum counts only signed Normal sales
        // whose reference is this number.
        var amounts = await db.Invoices.AsNoTracking()
            .Where(x => x.ReferentDocumentNumber == invoiceNumber && x.SdcDateTime != null
                && x.InvoiceType == InvoiceType.Normal && x.TransactionType == TransactionType.Sale)
            .Select(x => x.TotalAmount).ToListAsync();
        // The totals are summed in memory; an empty list sums to 0.
        return amounts.Sum();
    });

    /// <summary>
    /// One row per line of the signed Normal invoices of the days (and Advance ones when asked),
    /// ordered by date, counter and line.
    /// </summary>
    public Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest esirSaleOverviewRequest) => Run(async db =>
    {
        var includeAdvance = esirSaleOverviewRequest.IncludeAdvance;
        // Advance invoices are added only when the request asks for them. Rows are ordered by
        // signing time, then by the device's total counter.
        var invoices = await InDays(WithGraph(db), esirSaleOverviewRequest.DateFrom, esirSaleOverviewRequest.DateTo)
            .Where(x => x.SdcDateTime != null && (x.InvoiceType == InvoiceType.Normal || (includeAdvance && x.InvoiceType == InvoiceType.Advance)))
            .OrderBy(x => x.SdcDateTime).ThenBy(x => x.TotalCounter).ToListAsync();

        // Gathers the distinct item codes used across these invoices, so one query can fetch the
        // item catalogue's external ids for all of them.
        var codes = invoices.SelectMany(x => x.Items).Select(x => x.Code).Where(x => x != null).Distinct().ToList();
        // Items are sorted by Id before grouping. When several catalogue items share a code, the
        // lowest Id supplies the ExternalId.
        var externalIds = (await db.Items.AsNoTracking().Where(x => codes.Contains(x.Code)).OrderBy(x => x.Id)
                .Select(x => new { x.Code, x.ExternalId }).ToListAsync())
            .GroupBy(x => x.Code!).ToDictionary(x => x.Key, x => x.First().ExternalId);

        var rows = new List<EsirSaleOverview>();
        foreach (var invoice in invoices)
        {
            // All payment type names of an invoice go into one comma-separated string that repeats
            // on each of its rows.
            var paymentTypes = string.Join(", ", invoice.Payments.Select(p => new PaymentTypeEnumWrapper(p.PaymentType).PaymentTypeText));
            // Numbering restarts at 1 for each invoice.
            var position = 0;
            foreach (var item in invoice.Items)
            {
                // Only the first label counts. Its tax rate is looked up among the invoice's
                // taxes: label A with a tax row A at 20 gives ItemTax 20, and no matching row
                // gives 0.
                var label = item.Labels.FirstOrDefault()?.Label;
                rows.Add(new EsirSaleOverview
                {
                    Date = DateTimeOffset.TryParse(invoice.SdcDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.DateTime : invoice.Created,
                    BuyerID = invoice.BuyerId,
                    TotalCounter = invoice.TotalCounter.ToString(CultureInfo.InvariantCulture),
                    PFRNumber = invoice.InvoiceNumber,
                    REFNumber = invoice.ReferentDocumentNumber,
                    PaymentType = paymentTypes,
                    ExternalCode = invoice.ExternalInvoiceNumber,
                    Position = ++position,
                    ItemExternalCode = item.Code != null && externalIds.TryGetValue(item.Code, out var externalId) ? externalId : null,
                    ItemCode = item.Code,
                    ItemName = item.Name,
                    ItemQuantity = item.Quantity,
                    ItemTax = invoice.Taxes.FirstOrDefault(t => t.TaxLabel == label)?.TaxRate ?? 0m,
                    ItemPrice = item.UnitPrice,
                    ItemTotalPrice = item.TotalAmount
                });
            }
        }
        return rows;
    });

    #endregion

    #region Users

    /// <summary>
    /// Returns the user or null; the user is found by name, with case ignored through the NOCASE
    /// column.
    /// </summary>
    public Task<UserDTO> CheckIfUserExists(string username) => GetUserByName(username);

    /// <summary>
    /// The user with this name, with its stored password hash, or null. Whether the password
    /// matches and whether the user is active are the caller's checks.
    /// </summary>
    public Task<UserDTO> GetUser(UserDTO user) => Run(async db =>
    {
        // Thanks to the column's NOCASE collation, "ADMIN" finds the user "admin".
        var row = await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Username == user.Username);
        var dto = ToDto(row);
        if (dto != null)
        {
            // ToDto leaves the password out, so it is copied here and only for this method.
            dto.Password = row.Password;
        }
        return dto;
    });

    public Task CreateUser(UserDTO user) => Run(async db =>
    {
        // A name that differs from an existing one only in case breaks the unique index; Run
        // reports that as EsirPersistenceOperationFailedException.
        db.Users.Add(new Models.EsirUser
        {
            Username = user.Username,
            Password = user.Password,
            Name = user.Name,
            OperatorCode = user.OperatorCode,
            Active = user.Active,
            Role = user.Role
        });
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// An unknown id deletes nothing and raises no error.
    /// </summary>
    public Task DeleteUser(int id) => Run(db => db.Users.Where(x => x.Id == id).ExecuteDeleteAsync());

    public Task<UserDTO> GetUserByName(string username) =>
        Run(async db => ToDto(await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Username == username)));

    /// <summary>
    /// Updates the user with this Id; the stored password stays when none is sent.
    /// </summary>
    public Task UpdateUser(UserDTO user) => Run(async db =>
    {
        // The row is loaded with tracking so only the changed columns are written. An unknown Id
        // returns without any change.
        var row = await db.Users.FirstOrDefaultAsync(x => x.Id == user.Id);
        if (row == null)
        {
            return;
        }
        row.Username = user.Username;
        row.Name = user.Name;
        row.OperatorCode = user.OperatorCode;
        row.Active = user.Active;
        row.Role = user.Role;
        // Null or empty keeps the stored password; anything else is written exactly as given.
        if (!string.IsNullOrEmpty(user.Password))
        {
            row.Password = user.Password;
        }
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// Active false means every user, not only the inactive ones.
    /// </summary>
    public Task<List<UserDTO>> GetUsers(UserFilters filters) => Run(async db =>
    {
        // The name filter matches any part of the name. Results are ordered by Id, unlike
        // GetAllUsers, which orders by name.
        var query = db.Users.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(filters.Username))
        {
            var username = filters.Username.Trim();
            query = query.Where(x => x.Username!.Contains(username));
        }
        if (filters.Active)
        {
            query = query.Where(x => x.Active);
        }
        return (await query.OrderBy(x => x.Id).ToListAsync()).Select(ToDto).ToList();
    });

    public Task<List<UserDTO>> GetAllUsers() =>
        Run(async db => (await db.Users.AsNoTracking().OrderBy(x => x.Username).ToListAsync()).Select(ToDto).ToList());

    #endregion

    #region Licence

    /// <summary>
    /// Null clears the stored licence; otherwise the one licence row is written.
    /// </summary>
    public Task UpdateLicence(EsirLicenceInfo info) => Run(async db =>
    {
        // Deletes every licence row in one statement.
        if (info == null)
        {
            await db.Licence.ExecuteDeleteAsync();
            return;
        }
        // The lowest-Id row is overwritten, or a new row is created when the table is empty.
        var row = await db.Licence.OrderBy(x => x.Id).FirstOrDefaultAsync();
        if (row == null)
        {
            row = new Models.EsirLicence();
            db.Licence.Add(row);
        }
        row.LicenceKey = info.LicenceKey;
        row.LicenceSerialNumber = info.LicenceSerialNumber;
        row.LicenceDeviceId = info.LicenceDeviceId;
        row.LicenceActiveUntil = info.LicenceActiveUntil;
        row.LicenceValidUntil = info.LicenceValidUntil;
        row.ServerSignature = info.ServerSignature;
        await db.SaveChangesAsync();
    });

    public Task<EsirLicenceInfo> GetLicence() => Run(async db =>
    {
        // Null when no licence is stored; otherwise the lowest-Id row.
        var row = await db.Licence.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync();
        return row == null ? null : new EsirLicenceInfo
        {
            LicenceKey = row.LicenceKey,
            LicenceSerialNumber = row.LicenceSerialNumber,
            LicenceDeviceId = row.LicenceDeviceId,
            LicenceActiveUntil = row.LicenceActiveUntil,
            LicenceValidUntil = row.LicenceValidUntil,
            ServerSignature = row.ServerSignature
        };
    });

    #endregion

    #region Measurement units

    /// <summary>
    /// Units come back in insertion order; the seeded "kom" is first unless it has been deleted.
    /// </summary>
    public Task<List<MeasurementUnitDTO>> GetMeasurmentUnits() => Run(db => db.MeasurementUnits.AsNoTracking().OrderBy(x => x.Id)
        .Select(x => new MeasurementUnitDTO { Id = x.Id, Code = x.Code, Description = x.Description }).ToListAsync());

    public Task AddMeasurmentUnit(MeasurementUnit measurementUnit) => Run(async db =>
    {
        db.MeasurementUnits.Add(new Models.EsirMeasurementUnit { Code = measurementUnit.Code, Description = measurementUnit.Description });
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// An unknown id deletes nothing and raises no error.
    /// </summary>
    public Task DeleteMeasurmentUnit(int id) => Run(db => db.MeasurementUnits.Where(x => x.Id == id).ExecuteDeleteAsync());

    /// <summary>
    /// Null when no unit has that id.
    /// </summary>
    public Task<MeasurementUnitDTO> GetMeasurmentUnit(int measurmentUnitId) => Run(db => db.MeasurementUnits.AsNoTracking()
        .Where(x => x.Id == measurmentUnitId)
        .Select(x => new MeasurementUnitDTO { Id = x.Id, Code = x.Code, Description = x.Description }).FirstOrDefaultAsync());

    /// <summary>
    /// One UPDATE statement; an unknown Id changes nothing.
    /// </summary>
    public Task UpdateMeasurmentUnit(MeasurementUnitDTO measurementUnit) => Run(db => db.MeasurementUnits.Where(x => x.Id == measurementUnit.Id)
        .ExecuteUpdateAsync(s => s.SetProperty(x => x.Code, measurementUnit.Code).SetProperty(x => x.Description, measurementUnit.Description)));

    #endregion

    public void Dispose()
    {
        // A second call returns here, so the pool is cleared only once.
        if (_Disposed)
        {
            return;
        }
        _Disposed = true;
        // Pooled connections keep the file open; they are closed with the service.
        using var connection = new SqliteConnection(_ConnectionString);
        // The connection is never opened; it only names the pool that ClearPool empties, the pool
        // for this connection string.
        SqliteConnection.ClearPool(connection);
    }

    public ValueTask DisposeAsync()
    {
        // All the work is synchronous, so the result is an already completed task.
        Dispose();
        return ValueTask.CompletedTask;
    }

    #region Helpers

    /// <summary>
    /// CallerMemberName records the public method's name, for example "SaveInvoice", in the wrapped
    /// exception. The context is disposed after the work's task finishes, so anything returned has
    /// to be materialised before then.
    /// </summary>
    private async Task<T> Run<T>(Func<EsirDbContext, Task<T>> work, [CallerMemberName] string operation = "")
    {
        try
        {
            await using var db = new EsirDbContext(_ConnectionString);
            return await work(db);
        }
        catch (Exception ex) when (ex is DbException || ex is DbUpdateException)
        {
            throw new EsirPersistenceOperationFailedException(operation, ex);
        }
    }

    /// <summary>
    /// Wraps work that has no result in the generic form so both forms share the same context
    /// handling and error handling.
    /// </summary>
    private Task Run(Func<EsirDbContext, Task> work, [CallerMemberName] string operation = "") =>
        Run(async db => { await work(db); return true; }, operation);

    /// <summary>
    /// Invoices with items and their labels, payments and taxes, each in insertion order.
    /// </summary>
    private static IQueryable<Models.EsirInvoice> WithGraph(EsirDbContext db) => db.Invoices.AsNoTracking()
        .Include(x => x.Items.OrderBy(i => i.Id)).ThenInclude(i => i.Labels.OrderBy(l => l.Id))
        .Include(x => x.Payments.OrderBy(p => p.Id))
        .Include(x => x.Taxes.OrderBy(t => t.Id))
        .AsSplitQuery();

    /// <summary>
    /// Whole days, both ends included; a null bound is open. The day is the device's SdcDateTime
    /// as it was written (ISO text), or Created for an unsigned invoice.
    /// </summary>
    private static IQueryable<Models.EsirInvoice> InDays(IQueryable<Models.EsirInvoice> query, DateTime? from, DateTime? to)
    {
        // Example: for day D, a signed invoice passes when its ISO text sorts at or after "D". Its
        // full timestamp starts with D, so any time on that day sorts after it.
        if (from.HasValue)
        {
            var day = from.Value.Date;
            var dayText = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The comparison runs in SQL on the stored text, so the day is the one written by the
            // device, with no time zone conversion.
            query = query.Where(x => x.SdcDateTime != null ? string.Compare(x.SdcDateTime, dayText) >= 0 : x.Created >= day);
        }
        if (to.HasValue)
        {
            // The upper bound is exclusive and set to the next day, so any time on the last day
            // still sorts below it.
            var nextDay = to.Value.Date.AddDays(1);
            var nextDayText = nextDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            query = query.Where(x => x.SdcDateTime != null ? string.Compare(x.SdcDateTime, nextDayText) < 0 : x.Created < nextDay);
        }
        return query;
    }

    /// <summary>
    /// A null row gives null. The password is never copied here.
    /// </summary>
    private static UserDTO ToDto(Models.EsirUser user) => user == null ? null : new UserDTO
    {
        Id = user.Id,
        Username = user.Username,
        Name = user.Name,
        OperatorCode = user.OperatorCode,
        Active = user.Active,
        Role = user.Role
    };

    #endregion
}
