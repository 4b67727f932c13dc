/*
 * Maps the invoice, item, tax, payment-type, user, licence, unit and settings types to named
 * SQLite tables through EF Core. The connection string comes in through the constructor and is
 * applied in OnConfiguring, so no options object is needed to make a context. OnModelCreating
 * builds ownership chains with cascading deletes: an invoice owns its items, payments and taxes,
 * and an item owns its labels. Likewise a tax group owns its categories and a category owns its
 * rates. Indexes back the lookups the persistence service runs: request ids, invoice number parts,
 * referent document, creation and signing time, and item code.
 */
using Esir.Persistence.SQLite.Models;
using Microsoft.EntityFrameworkCore;

namespace Esir.Persistence.SQLite;

/// <summary>
/// The SQLite tables. A new context is made for every call of the persistence service, so one is
/// never shared between requests.
/// </summary>
public class EsirDbContext : DbContext
{
    /// <summary>
    /// Kept only so that OnConfiguring can hand it to UseSqlite; every context made from the same
    /// string opens the same file.
    /// </summary>
    private readonly string _ConnectionString;

    public EsirDbContext(string connectionString)
    {
        _ConnectionString = connectionString;
    }

    public DbSet<EsirInvoice> Invoices => Set<EsirInvoice>();
    public DbSet<EsirInvoiceItem> InvoiceItems => Set<EsirInvoiceItem>();
    public DbSet<EsirInvoiceItemLabel> InvoiceItemLabels => Set<EsirInvoiceItemLabel>();
    public DbSet<EsirInvoicePayment> InvoicePayments => Set<EsirInvoicePayment>();
    public DbSet<EsirInvoiceTax> InvoiceTaxes => Set<EsirInvoiceTax>();
    public DbSet<EsirItem> Items => Set<EsirItem>();
    public DbSet<Esir.Core.Models.EsirSettings> Settings => Set<Esir.Core.Models.EsirSettings>();
    public DbSet<EsirTaxRateGroup> TaxRateGroups => Set<EsirTaxRateGroup>();
    public DbSet<EsirTaxCategory> TaxCategories => Set<EsirTaxCategory>();
    public DbSet<EsirTaxRate> TaxRates => Set<EsirTaxRate>();
    public DbSet<EsirPaymentTypeRecord> PaymentTypes => Set<EsirPaymentTypeRecord>();
    public DbSet<EsirUser> Users => Set<EsirUser>();
    public DbSet<EsirLicence> Licence => Set<EsirLicence>();
    public DbSet<EsirMeasurementUnit> MeasurementUnits => Set<EsirMeasurementUnit>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Runs when the context is first used, so a wrong path or a locked file fails at the first
        // query, not in the constructor.
        optionsBuilder.UseSqlite(_ConnectionString);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<EsirInvoice>(invoice =>
        {
            invoice.ToTable("Invoices");
            // Neither value becomes a column. Queries that need the invoice number build it from
            // RequestedBy, SignedBy and TotalCounter.
            invoice.Ignore(x => x.InvoiceCounter);
            invoice.Ignore(x => x.InvoiceNumber);
            // Null until the device has signed the invoice; an unsigned row keeps SdcDateTime NULL.
            foreach (var column in new[] { nameof(EsirInvoice.RequestedBy), nameof(EsirInvoice.SignedBy), nameof(EsirInvoice.SdcDateTime),
                         nameof(EsirInvoice.VerificationUrl), nameof(EsirInvoice.ExternalInvoiceNumber), nameof(EsirInvoice.LocationName),
                         nameof(EsirInvoice.Tin), nameof(EsirInvoice.OrganizationName), nameof(EsirInvoice.Address), nameof(EsirInvoice.City),
                         nameof(EsirInvoice.SdcRequest), nameof(EsirInvoice.SdcResponse) })
            {
                invoice.Property(column).IsRequired(false);
            }
            // Deleting an invoice deletes its items, payments and taxes with it, and through the
            // item mapping below, the items' labels as well.
            invoice.HasMany(x => x.Items).WithOne().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Cascade);
            invoice.HasMany(x => x.Payments).WithOne().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Cascade);
            invoice.HasMany(x => x.Taxes).WithOne().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Cascade);
            // A second insert with the same RequestId breaks this unique index and fails at
            // SaveChanges with a DbUpdateException.
            invoice.HasIndex(x => x.RequestId).IsUnique();
            invoice.HasIndex(x => x.ExternalRequestId);
            // Serves the lookup by invoice number, which filters on SignedBy and TotalCounter
            // together.
            invoice.HasIndex(x => new { x.SignedBy, x.TotalCounter });
            invoice.HasIndex(x => x.ReferentDocumentNumber);
            invoice.HasIndex(x => x.Created);
            // Backs the day filters, which compare SdcDateTime as ISO text against day boundaries.
            invoice.HasIndex(x => x.SdcDateTime);
        });

        modelBuilder.Entity<EsirInvoiceItem>(item =>
        {
            item.ToTable("InvoiceItems");
            item.Property(x => x.Name).IsRequired(false);
            item.Property(x => x.MeasurementUnit).IsRequired(false);
            item.HasMany(x => x.Labels).WithOne().HasForeignKey(x => x.InvoiceItemId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<EsirInvoiceItemLabel>().ToTable("InvoiceItemLabels");
        modelBuilder.Entity<EsirInvoicePayment>().ToTable("InvoicePayments");
        modelBuilder.Entity<EsirInvoiceTax>().ToTable("InvoiceTaxes");

        modelBuilder.Entity<EsirItem>(item =>
        {
            item.ToTable("Items");
            item.HasIndex(x => x.Code);
            item.HasIndex(x => x.ExternalId);
        });

        // The stored settings model is the row itself, keyed by a column it does not carry.
        modelBuilder.Entity<Esir.Core.Models.EsirSettings>(settings =>
        {
            settings.ToTable("Settings");
            // A shadow key: the table gets an Id column that the settings class itself never
            // carries.
            settings.Property<int>("Id");
            settings.HasKey("Id");
            // Runs after the properties have been discovered, so every string column of the
            // settings row may hold NULL.
            foreach (var text in settings.Metadata.GetProperties().Where(x => x.ClrType == typeof(string)))
            {
                text.IsNullable = true;
            }
        });

        modelBuilder.Entity<EsirTaxRateGroup>(group =>
        {
            group.ToTable("TaxRateGroups");
            // Removing a group removes its categories and, through the next mapping, their rates.
            group.HasMany(x => x.TaxCategories).WithOne().HasForeignKey(x => x.TaxRateGroupId).OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<EsirTaxCategory>(category =>
        {
            category.ToTable("TaxCategories");
            category.HasMany(x => x.TaxRates).WithOne().HasForeignKey(x => x.TaxCategoryId).OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<EsirTaxRate>().ToTable("TaxRates");

        modelBuilder.Entity<EsirPaymentTypeRecord>().ToTable("PaymentTypes");

        modelBuilder.Entity<EsirUser>(user =>
        {
            user.ToTable("Users");
            // NOCASE makes SQLite compare user names case-insensitively for ASCII letters. Lookups
            // by name ignore case, and the unique index below rejects "Admin" when "admin" exists.
            user.Property(x => x.Username).UseCollation("NOCASE");
            user.HasIndex(x => x.Username).IsUnique();
        });

        modelBuilder.Entity<EsirLicence>().ToTable("Licence");
        modelBuilder.Entity<EsirMeasurementUnit>().ToTable("MeasurementUnits");
    }
}
