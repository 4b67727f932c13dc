using Esir.Api;
using Esir.Api.Sdc;
using Esir.Api.Taxes;
using Esir.Api.User;
using Esir.Core;
using Esir.Core.Licencing;

namespace Esir.Tests.Persistence;

public class CataloguePersistenceTests : IAsyncLifetime
{
    private readonly TempDatabase _Db = new();

    public Task InitializeAsync() => _Db.InitializeAsync();

    public Task DisposeAsync() => _Db.DisposeAsync();

    [Fact]
    public async Task FirstStartSeedsWhatNothingElseCreatesAndNoTaxRates()
    {
        var service = _Db.Service;
        await service.InitializeAsync();

        Assert.Equal(Path.Combine(_Db.Paths.DefaultAbsoluteDatabasePath, "esir.db"), service.DatabasePath);
        Assert.Equal("ok", await service.HealthCheck());
        Assert.Equal(7550, (await service.GetSettingsAsync()).Port);
        Assert.Equal(Enum.GetValues<PaymentType>().Select(t => (int)t), (await service.GetAllPaymentTypes()).Select(p => p.FiskalId));
        Assert.All(await service.GetAllPaymentTypes(), p => Assert.Null(p.Value));
        Assert.Single(await service.GetMeasurmentUnits());
        Assert.Empty(await service.GetCurrentTaxRatesLabels());
    }

    [Fact]
    public async Task TaxConfigurationIsReplacedWholeAndTheLatestGroupGivesTheLabels()
    {
        var service = _Db.Service;
        await service.UpdateTaxRateGroups([Group(1, new DateTime(2020, 1, 1), "X")]);
        await service.UpdateTaxRateGroups([Group(2, new DateTime(2021, 1, 1), "Ђ", "Е"), Group(3, new DateTime(2024, 1, 1), "A", "B")]);

        var groups = (await service.GetTaxRateConfiguration()).ToList();
        Assert.Equal([3, 2], groups.Select(g => g.GroupId));
        Assert.Equal(["A", "B"], groups[0].TaxCategories.Single().TaxRates.Select(r => r.Label));
        Assert.Equal(["A", "B"], (await service.GetCurrentTaxRatesLabels()).Order());
    }

    [Fact]
    public async Task ItemsAreFoundByCodeAndByExternalId()
    {
        var service = _Db.Service;
        await service.AddItem(new EsirItem { Id = 99, Code = "101", ExternalId = "EXT-1", Name = "Hleb", Labels = ["A", "B"], UnitPrice = 80m, MeasurementUnit = "kom" });

        var byCode = await service.GetItemByCode("101");
        Assert.Equal(["A", "B"], byCode.Labels);
        Assert.NotEqual(99, byCode.Id);
        Assert.Equal(byCode.Id, (await service.GetItemByExternalId("EXT-1")).Id);
        Assert.Null(await service.GetItemByCode("102"));
        Assert.Null(await service.GetItemByCode(null));
        Assert.Null(await service.GetItemByExternalId("EXT-2"));
        Assert.Equal("101 Hleb", (await service.GetAllItems()).Single().CodeName);
    }

    [Fact]
    public async Task UsersLogInByHashedPasswordAndKeepItWhenUpdatedWithoutOne()
    {
        var users = new UserService(_Db.Service);
        Assert.Equal("admin", (await users.Login(new UserDTO { Username = "admin", Password = "admin" })).Role);

        await users.CreateUser(new User { Username = "pera", Password = "tajna", Name = "Pera", OperatorCode = "op1", Active = true });
        Assert.False(await users.CheckIfUserExists("pera"));
        var pera = await users.GetUserByName("pera");
        Assert.Null(pera.Password);

        pera.Name = "Pera Perić";
        await users.UpdateUser(pera);
        var login = await users.Login(new UserDTO { Username = "pera", Password = "tajna" });
        Assert.Equal(("user", "op1"), (login.Role, login.OperatorCode));
        Assert.Equal("Pera Perić", (await users.GetUserByName("pera")).Name);
        await Assert.ThrowsAsync<Exception>(() => users.Login(new UserDTO { Username = "pera", Password = "druga" }));
        Assert.Equal(2, (await users.GetUsers(new UserFilters())).Count);

        // Passwords are stored salted: the same password twice gives two hashes, and the seeded
        // admin's unsalted hash is replaced at its login.
        await users.CreateUser(new User { Username = "mika", Password = "tajna", Name = "Mika", OperatorCode = "op2", Active = true });
        var stored = new[] { "pera", "mika", "admin" }.Select(name => _Db.Service.GetUser(new UserDTO { Username = name }).Result.Password).ToList();
        Assert.All(stored, hash => Assert.StartsWith("PBKDF2$", hash));
        Assert.NotEqual(stored[0], stored[1]);
        Assert.Equal("admin", (await users.Login(new UserDTO { Username = "admin", Password = "admin" })).Role);
    }

    [Fact]
    public async Task LicenceIsStoredAsGivenAndClearedWithNull()
    {
        var service = _Db.Service;
        Assert.Null(await service.GetLicence());
        var until = new DateTime(2026, 3, 31, 23, 59, 59);
        await service.UpdateLicence(new EsirLicenceInfo { LicenceKey = "K1", LicenceActiveUntil = until, LicenceValidUntil = until.AddDays(-30), ServerSignature = "sig" });
        await service.UpdateLicence(new EsirLicenceInfo { LicenceKey = "K2", LicenceActiveUntil = until, LicenceValidUntil = until.AddDays(-30), ServerSignature = "sig" });

        var licence = await service.GetLicence();
        Assert.Equal(("K2", until), (licence.LicenceKey, licence.LicenceActiveUntil));

        await service.UpdateLicence(null);
        Assert.Null(await service.GetLicence());
    }

    private static EsirTaxRateGroup Group(int groupId, DateTime validFrom, params string[] labels) => new()
    {
        GroupId = groupId,
        ValidFrom = validFrom,
        TaxCategories =
        [
            new EsirTaxCategory
            {
                CategoryId = 1, Name = "ECAL", Type = TaxCategoryType.TaxOnNet, OrderId = 1,
                TaxRates = labels.Select((l, i) => new EsirTaxRate { RateId = i + 1, Label = l, Rate = 20m }).ToArray()
            }
        ]
    };
}
