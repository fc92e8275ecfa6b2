/*
 * Tests the local user memory through dependency injection against a per-test temporary directory.
 * Open builds a fresh service provider each time on the same storage path, so a second Open
 * followed by LoadAsync acts like a restart. Writes are tied to a workspace and require consent
 * for it, which OpenWithConsentAsync grants for Workspace. The tests cover recall, forgetting,
 * keyed replacement, export, consent and limits, and rejecting a tampered facts file.
 */
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Memory.Local;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Memory.Local.Tests;

public sealed class LocalUserMemoryTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own directory, removed by
    /// Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("memory-tests-").FullName;
    private string Workspace => Path.Combine(_dir, "repo");

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private IUserMemory Open(Action<LocalUserMemoryOptions>? configure = null) =>
        new ServiceCollection().AddLogging()
            .AddLocalUserMemory(o => { o.StoragePath = Path.Combine(_dir, "memory"); configure?.Invoke(o); })
            .BuildServiceProvider().GetRequiredService<IUserMemory>();

    private async Task<IUserMemory> OpenWithConsentAsync(Action<LocalUserMemoryOptions>? configure = null)
    {
        var memory = Open(configure);
        await memory.GrantConsentAsync(Workspace, "rules-hash");
        return memory;
    }

    [Fact]
    public async Task RememberedFact_IsRecalledAfterARestart()
    {
        var memory = await OpenWithConsentAsync();

        var result = await memory.RememberAsync("Prefers tabs over spaces", MemoryCategory.Preferences, Workspace);

        Assert.True(result.Success);
        var reopened = Open();
        await reopened.LoadAsync();
        // Recall matches "TABS" against "tabs", so the search ignores case.
        Assert.Equal("Prefers tabs over spaces", Assert.Single(reopened.Recall("TABS")).Content);
    }

    [Fact]
    public async Task ListByCategory_AndForget_HideForgottenFacts()
    {
        var memory = await OpenWithConsentAsync();
        await memory.RememberAsync("Works on the billing team", MemoryCategory.Professional, Workspace);
        await memory.RememberAsync("Drinks green tea", MemoryCategory.Preferences, Workspace);

        Assert.Single(memory.RecallByCategory(MemoryCategory.Professional));
        // Forgetting by text hides the fact from category listing and reports the count, one here.
        Assert.Equal(1, await memory.ForgetAsync("billing"));
        Assert.Empty(memory.RecallByCategory(MemoryCategory.Professional));
        // With one active fact left, "all" forgets it and reports 1.
        Assert.Equal(1, await memory.ForgetAsync("all"));
        Assert.Empty(memory.Recall("tea"));
    }

    [Fact]
    public async Task RememberByKey_ReplacesThePreviousValue()
    {
        var memory = await OpenWithConsentAsync();
        await memory.RememberByKeyAsync("editor", "vim", MemoryCategory.Technical, Workspace);

        var result = await memory.RememberByKeyAsync("editor", "emacs", MemoryCategory.Technical, Workspace);

        Assert.Equal("vim", result.Replaced?.Content);
        Assert.Equal("emacs", Assert.Single(memory.Recall("editor")).Content);
    }

    [Fact]
    public async Task Export_CarriesFactsConsentsAndTheAuditTrail()
    {
        var memory = await OpenWithConsentAsync();
        await memory.RememberAsync("Lives in Lyon", MemoryCategory.Identity, Workspace);
        await memory.ForgetAsync("Lyon");

        var snapshot = await memory.ExportAsync();

        // A forgotten fact is still exported, marked with SupersededAt.
        Assert.NotNull(Assert.Single(snapshot.Facts).SupersededAt);
        Assert.Single(snapshot.Consents);
        // The trail holds exactly the remember and forget actions, in that order; granting consent
        // is not among them.
        Assert.Equal(new[] { "remember", "forget" }, snapshot.AuditTrail.Select(e => e.Action));
        // A fresh instance exports the stored fact without an explicit LoadAsync.
        Assert.Single((await Open().ExportAsync()).Facts);
    }

    [Fact]
    public async Task Writes_NeedConsentForTheirWorkspace_AndStayWithinLimits()
    {
        // A limit of one successful remember per session.
        var memory = await OpenWithConsentAsync(o => o.MaxRememberCallsPerSession = 1);

        // A workspace with no consent is refused, and the refusal is audited.
        var other = await memory.RememberAsync("Fact", MemoryCategory.General, Path.Combine(_dir, "other"));
        Assert.Equal(MemoryWriteError.ConsentRequired, other.Error);
        Assert.Contains(memory.GetAuditTrail(), e => e.Result == "consent_required");

        // The refused write did not use up the single allowed call.
        Assert.True((await memory.RememberAsync("First", MemoryCategory.General, Workspace)).Success);
        Assert.Equal(MemoryWriteError.CapacityExceeded, (await memory.RememberAsync("Second", MemoryCategory.General, Workspace)).Error);

        await memory.RevokeConsentAsync(Workspace);
        Assert.False(memory.HasConsent(Workspace));
    }

    [Fact]
    public async Task TamperedFactsFile_IsRefused_AndDiagnosticsReportIt()
    {
        var memory = await OpenWithConsentAsync();
        await memory.RememberAsync("Uses dark mode", MemoryCategory.Preferences, Workspace);
        var storage = Path.Combine(_dir, "memory");
        Assert.True((await memory.ValidateStorageAsync()).IntegrityVerified);
        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute, File.GetUnixFileMode(storage));

        var facts = Path.Combine(storage, "facts.json");
        // Changing the stored text without updating anything else makes the file fail its
        // integrity check.
        await File.WriteAllTextAsync(facts, (await File.ReadAllTextAsync(facts)).Replace("dark", "light"));

        var reopened = Open();
        await reopened.LoadAsync();
        // The tampered facts are not loaded, while diagnostics still find the storage writable
        // with correct permissions.
        Assert.Empty(reopened.Recall("mode"));
        var diagnostic = await reopened.ValidateStorageAsync();
        Assert.False(diagnostic.IntegrityVerified);
        Assert.True(diagnostic.IsWritable && diagnostic.PermissionsCorrect);
    }
}
