namespace FarmHub.Core;

/// the presets file, read once per session and kept until a change is saved
public sealed class PresetStore
{
    private readonly IPresetFile _file;
    private readonly Func<string> _firstPresetName;
    private readonly Action<string> _log;
    private PresetBook _book;

    public PresetStore(IPresetFile file, Func<string> firstPresetName, Action<string> log)
    {
        _file = file;
        _firstPresetName = firstPresetName;
        _log = log;
    }

    public PresetBook Book()
    {
        if (_book != null) return _book;
        string contents = _file.Read();
        // with no file, each call builds a fresh book, not cached.
        if (contents == null) return PresetBook.First(_firstPresetName());
        PresetBook read = string.IsNullOrWhiteSpace(contents) ? null : PresetJson.ReadBook(contents);
        // only unreadable text is set aside; blank text just gives the first book.
        if (read == null && !string.IsNullOrWhiteSpace(contents)) _file.SetAside();
        _book = read ?? PresetBook.First(_firstPresetName());
        _log($"presets: {_book.Presets.Count}");
        return _book;
    }

    public KeepResult Keep(PresetBook book)
    {
        // nothing is written over a file that was not read; this reads it and reports NotRead.
        // With no file there is nothing to lose, and the edit is kept.
        if (_book == null)
        {
            Book();
            if (_book != null) return KeepResult.NotRead;
        }
        _book = book;
        return _file.Replace(PresetJson.WriteBook(book)) ? KeepResult.Saved : KeepResult.NotSaved;
    }
}
