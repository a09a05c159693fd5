using System.Globalization;

namespace FarmHub.Core;

public sealed record FarmPreset(
    string Id,
    string Name,
    IReadOnlyDictionary<int, IReadOnlyList<SeedStep>> Seeds,
    IReadOnlyList<int> Fertilizers,
    IReadOnlyList<CropFertilizer> PerCrop,
    bool SkipUnsuitable,
    bool Fertilize,
    bool AutoReplant)
{
    /// what to put in a pot of this capacity; none of it when the pot has none of it
    public IReadOnlyList<SeedStep> SeedsFor(int capacity) =>
        Seeds.TryGetValue(capacity, out IReadOnlyList<SeedStep> steps) ? steps : Array.Empty<SeedStep>();

    /// <summary>
    /// the first matching entry wins; with none, the default of CropFertilizer comes back.
    /// </summary>
    public CropFertilizer FertilizerFor(int plantId) =>
        PerCrop.FirstOrDefault(crop => crop.PlantId == plantId);
}

public sealed record PresetBook(
    IReadOnlyList<FarmPreset> Presets,
    IReadOnlyDictionary<string, string> Uses,
    IReadOnlyDictionary<string, IReadOnlyDictionary<long, string>> Overrides)
{
    /// <summary>
    /// same "p" plus number form NewId makes, so a new preset never takes it while it exists.
    /// </summary>
    public const string FirstPresetId = "p1";

    /// the use that covers every pot
    public const string AllUse = "all";

    /// the book to start from: one preset that covers every pot
    public static PresetBook First(string firstPresetName) => new(
        new[] { new FarmPreset(FirstPresetId, firstPresetName,
            new Dictionary<int, IReadOnlyList<SeedStep>>(), Array.Empty<int>(), Array.Empty<CropFertilizer>(),
            SkipUnsuitable: true, Fertilize: true, AutoReplant: false) },
        new Dictionary<string, string> { [AllUse] = FirstPresetId },
        new Dictionary<string, IReadOnlyDictionary<long, string>>());

    /// <summary>
    /// invariant digits keep the key readable by IsUse in any locale; level -1 gives "f-1", which
    /// IsUse accepts.
    /// </summary>
    public static string FloorUse(int level) => "f" + level.ToString(CultureInfo.InvariantCulture);

    public static string AreaUse(int area) => "a" + area.ToString(CultureInfo.InvariantCulture);

    /// the keys a use map may hold; other keys given to a save are left out
    public static bool IsUse(string key) =>
        key == AllUse ||
        (key.Length > 1 && (key[0] == 'a' || key[0] == 'f') &&
            int.TryParse(key.Substring(1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _));

    /// <summary>
    /// a null id finds nothing; with repeated ids the first wins.
    /// </summary>
    public FarmPreset Find(string presetId) =>
        presetId == null ? null : Presets.FirstOrDefault(preset => preset.Id == presetId);

    /// the preset one pot follows: its own mark, what its area answers to, what its floor answers to,
    /// then the one that covers all
    public FarmPreset PresetFor(string saveKey, Pot pot) =>
        Find(OverrideFor(saveKey, pot.Id)) ?? Used(AreaUse(pot.Area)) ?? Used(FloorUse(pot.Floor)) ?? Used(AllUse);

    /// the preset that answers to a floor, when a method on that floor runs with none chosen
    public FarmPreset PresetForFloor(int level) => Used(FloorUse(level)) ?? Used(AllUse);

    /// the preset one pot of this save is marked with, when one marks it
    public string OverrideFor(string saveKey, long potId) =>
        saveKey != null && Overrides.TryGetValue(saveKey, out IReadOnlyDictionary<long, string> save) &&
        save.TryGetValue(potId, out string presetId)
            ? presetId
            : null;

    /// <summary>
    /// ordinal, so "a10" sorts before "a2".
    /// </summary>
    public IEnumerable<string> UsesOf(string presetId) =>
        Uses.Where(pair => pair.Value == presetId).Select(pair => pair.Key).OrderBy(key => key, StringComparer.Ordinal);

    /// keeps the preset (a new one takes a free id), unmarks the uses that left it, and gives
    /// it <paramref name="uses"/> — the uses another preset had before change hands
    public PresetBook Save(FarmPreset preset, IEnumerable<string> uses)
    {
        // an empty id marks a new preset, which takes a free one here.
        FarmPreset saved = string.IsNullOrEmpty(preset.Id) ? preset with { Id = NewId() } : preset;
        List<FarmPreset> presets = Presets.ToList();
        int found = presets.FindIndex(existing => existing.Id == saved.Id);
        if (found >= 0) presets[found] = saved; else presets.Add(saved);

        // keys that fail IsUse are dropped; repeats collapse.
        HashSet<string> wanted = uses.Where(IsUse).ToHashSet();
        // keeps other presets' marks unless wanted, and drops this preset's old ones, so a use it
        // no longer lists falls back.
        Dictionary<string, string> marks = Uses
            .Where(pair => pair.Value != saved.Id && !wanted.Contains(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value);
        // a wanted use another preset held moves to this one.
        foreach (string key in wanted) marks[key] = saved.Id;

        return this with { Presets = presets, Uses = marks };
    }

    /// drops the preset, unmarking the uses that were on it
    public PresetBook Delete(string presetId) => this with
    {
        Presets = Presets.Where(preset => preset.Id != presetId).ToList(),
        Uses = Uses.Where(pair => pair.Value != presetId).ToDictionary(pair => pair.Key, pair => pair.Value),
        Overrides = Overrides.ToDictionary(
            save => save.Key,
            save => (IReadOnlyDictionary<long, string>)save.Value.Where(pair => pair.Value != presetId)
                .ToDictionary(pair => pair.Key, pair => pair.Value))
    };

    /// marks the pots of one save the preset <paramref name="presetId"/> names; an empty id clears the marks
    public PresetBook Assign(string saveKey, IEnumerable<long> potIds, string presetId)
    {
        // copies, so this book stays as it was.
        Dictionary<string, IReadOnlyDictionary<long, string>> overrides =
            Overrides.ToDictionary(save => save.Key, save => save.Value);
        Dictionary<long, string> save = overrides.TryGetValue(saveKey, out IReadOnlyDictionary<long, string> current)
            ? current.ToDictionary(pair => pair.Key, pair => pair.Value)
            : new Dictionary<long, string>();
        foreach (long potId in potIds)
        {
            if (presetId.Length == 0) save.Remove(potId);
            else save[potId] = presetId;
        }
        // the save's entry stays even when it ends empty.
        overrides[saveKey] = save;
        return this with { Overrides = overrides };
    }

    /// <summary>
    /// a use left naming a missing preset gives null, so PresetFor goes on to the next step.
    /// </summary>
    private FarmPreset Used(string use) =>
        Uses.TryGetValue(use, out string presetId) ? Find(presetId) : null;

    private string NewId()
    {
        HashSet<string> taken = Presets.Select(preset => preset.Id).ToHashSet();
        // starts at count+1; with p1 and p3 held, count 2 tries p3 then returns p4. It always
        // ends, as taken is finite.
        for (int number = Presets.Count + 1;; number++)
        {
            string id = "p" + number.ToString(CultureInfo.InvariantCulture);
            if (!taken.Contains(id)) return id;
        }
    }
}
