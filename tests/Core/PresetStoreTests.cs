/*
 * Tests PresetStore over a file in a fresh temporary folder that Dispose deletes, with every log
 * line collected in _log. Each test reads with Book and writes with Keep, then checks the
 * KeepResult, the file's text and any set-aside copy. xUnit makes a new instance for each test, so
 * no two tests share a folder or a log.
 */
using FarmHub.Adapters;
using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public sealed class PresetStoreTests : IDisposable
{
    readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("farmhub-");
    readonly List<string> _log = [];

    string FilePath => Path.Combine(_dir.FullName, "farm-hub.json");

    /// <summary>
    /// A second store built on the same path has to read the file afresh, which is how a round trip
    /// is checked. The lambda supplies the name the first preset gets when there is no readable
    /// book.
    /// </summary>
    PresetStore Store(string path) => new(new PresetFileOnDisk(path, _log.Add), () => "My farm", _log.Add);

    public void Dispose() => _dir.Delete(recursive: true);

    [Fact]
    public void NoFile_GivesTheFirstBookAndKeepWritesWhatReadBookReadsBack()
    {
        var store = Store(FilePath);

        var first = store.Book();
        Assert.Equal(("p1", "My farm"), (first.Presets.Single().Id, first.Presets.Single().Name));
        Assert.Equal(Map(("all", "p1")), first.Uses);

        // Saving with an empty id lets the book choose one. Assigning pot 4 of save s1 to p2 only
        // makes sense because the new preset is expected to get p2.
        var edited = first.Save(Preset("", "Second"), ["f1"]).Assign("s1", [4], "p2");
        Assert.Equal(KeepResult.Saved, store.Keep(edited));

        var text = File.ReadAllText(FilePath);
        Assert.Equal(PresetJson.WriteBook(edited), text);
        Assert.Equal("p2", Store(FilePath).Book().OverrideFor("s1", 4));
    }

    [Theory]
    [InlineData("{\"presets\": [", true)]
    [InlineData("  \n", false)]   // blank text is not set aside
    public void UnreadableFile_IsSetAsideAndTheFirstBookStands(string text, bool setAside)
    {
        // Broken JSON is renamed to a .bad copy and the path is freed. Blank text stays where it
        // is. Either way the first book stands, and Keep writes the file again.
        File.WriteAllText(FilePath, text);
        var store = Store(FilePath);

        Assert.Equal("My farm", store.Book().Presets.Single().Name);
        Assert.Equal(setAside, _dir.GetFiles("farm-hub.json.*.bad").Length == 1);
        Assert.Equal(!setAside, File.Exists(FilePath));
        Assert.Equal(KeepResult.Saved, store.Keep(store.Book()));
        Assert.True(File.Exists(FilePath));
    }

    [Fact]
    public void Keep_BeforeTheFileWasRead_ReadsItAndWritesNothing()
    {
        var original = PresetJson.WriteBook(Book(Preset("p1", "Mine")));
        File.WriteAllText(FilePath, original);
        var store = Store(FilePath);

        // Keep before any Book call returns NotRead and leaves the file untouched, so a store
        // never overwrites a file it has not loaded.
        Assert.Equal(KeepResult.NotRead, store.Keep(Book(Preset("p9"))));
        Assert.Equal(original, File.ReadAllText(FilePath));
        Assert.Equal("Mine", store.Book().Presets.Single().Name);
    }

    [Fact]
    public void Keep_WhenTheFileCannotBeWritten_IsNotSaved()
    {
        // A plain file where the folder should be makes the write fail. Keep then reports NotSaved
        // and logs the failure, and the test shows it does not throw.
        var blocker = Path.Combine(_dir.FullName, "blocker");
        File.WriteAllText(blocker, "a file where a folder should be");
        var store = Store(Path.Combine(blocker, "farm-hub.json"));

        Assert.Equal(KeepResult.NotSaved, store.Keep(store.Book()));
        Assert.Contains(_log, line => line.Contains("could not be written"));
    }
}
