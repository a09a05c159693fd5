using System.Collections.Generic;

namespace FarmHub.Core;

/// <summary>
/// The farm's stable text, kept between the moments it changes.
///
/// The cache forgets the moment it is handed a world from another catalog or save, so a fresh
/// world built after a restart or a load is never tested against a print made for somebody
/// else's pots.
///
/// It keeps one slot per surface, the HUD and the farm window. <see cref="Builds"/> counts
/// how often either was rebuilt.
/// </summary>
public sealed class ViewCache
{
    FarmCatalog? _catalog;
    string? _saveKey;

    PresetBook? _hudBook;
    ulong _hudPrint;
    string? _hud;
    int _badge;

    PresetBook? _windowBook;
    ulong _windowPrint;
    string? _window;

    /// <summary>The farm's stable parts built so far — the audit that the cache is a cache.</summary>
    public int Builds { get; private set; }

    /// <summary>Drops whatever was about another farm.</summary>
    public void Forget()
    {
        _catalog = null;
        _saveKey = null;
        _hudBook = null;
        // Forget leaves the prints alone; the null text alone is enough to force the next rebuild.
        _hud = null;
        _badge = 0;
        _windowBook = null;
        _window = null;
    }

    /// <summary>
    /// The HUD's text and the count its button badge shows,
    /// recomputed only when what they were derived from has moved.
    /// </summary>
    public (string Hud, int Badge) Hud(FarmWorld world, PresetBook book, int rotWarnHours, bool fromPresets)
    {
        KeepFor(world);
        ulong print = FarmPrint.Hud(world, rotWarnHours, fromPresets);

        // A hit needs the same print and the very same book instance; an equal book built anew
        // still rebuilds. The null check stops a first call whose print happens to match the
        // zeroed field from returning nothing.
        if (_hud != null && print == _hudPrint && ReferenceEquals(book, _hudBook)) return (_hud, _badge);

        // One plan feeds both the prompt and the badge, so the two always agree with each other.
        FarmPlan plan = FarmView.Plan(world, book);
        _hud = HudView.Ready(world, book, rotWarnHours, fromPresets, plan);
        _badge = FarmView.NeedsYou(world, plan);
        _hudPrint = print;
        _hudBook = book;
        // Counts rebuilds of both surfaces together and is never reset, not even by Forget.
        Builds++;

        return (_hud, _badge);
    }

    /// <summary>The farm window's text, recomputed only when what it was derived from has moved.</summary>
    public string Window(FarmWorld world, PresetBook book, ViewSettings settings, IReadOnlyDictionary<(long, int), int>? filled = null)
    {
        KeepFor(world);
        ulong print = FarmPrint.Window(world, settings, filled);

        if (_window != null && print == _windowPrint && ReferenceEquals(book, _windowBook)) return _window;

        _window = FarmView.Ready(world, book, settings, filled);
        _windowPrint = print;
        _windowBook = book;
        Builds++;

        return _window;
    }

    void KeepFor(FarmWorld world)
    {
        // The catalog is compared by reference, the save key by value; a change in either drops
        // both slots.
        if (ReferenceEquals(world.Catalog, _catalog) && world.SaveKey == _saveKey) return;

        // Forget clears the catalog and key too, so the new ones must be stored after it.
        Forget();
        _catalog = world.Catalog;
        _saveKey = world.SaveKey;
    }
}
