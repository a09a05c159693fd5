namespace FarmHub.Core;

/// <summary>The window's edits of the preset book, each with what the player is told.</summary>
public static class BookEdits
{
    /// <summary>Marks the pots of this save with a preset; an empty preset id clears their marks.</summary>
    public static BookEdit Assign(PresetBook book, string? saveKey, PageCommand.Assign assign, bool isChinese)
    {
        // Marks are kept per save, so a game that was never saved has nowhere to keep them.
        if (saveKey is null) return new BookEdit(book, Texts.NoSave.Pick(isChinese));

        var count = assign.PotIds.Distinct().Count();
        var edited = book.Assign(saveKey, assign.PotIds, assign.PresetId);
        return new BookEdit(edited, assign.PresetId.Length == 0
            ? Texts.AssignedDefault.Say(isChinese, count)
            : Texts.AssignedOwn.Say(isChinese, count, book.Find(assign.PresetId)?.Name ?? assign.PresetId));
    }

    /// <summary>Saves a preset sent by the window, new or edited, with its uses.</summary>
    public static BookEdit SavePreset(PresetBook book, string json, bool isChinese)
    {
        var edit = PresetJson.ReadEdit(json, Texts.NewPresetName.Pick(isChinese));
        if (edit is null) return new BookEdit(book, Texts.PresetBad.Pick(isChinese));

        return new BookEdit(book.Save(edit.Preset, edit.Uses), Texts.PresetSaved.Say(isChinese, edit.Preset.Name));
    }

    public static BookEdit DeletePreset(PresetBook book, string presetId, bool isChinese)
        => new(book.Delete(presetId), Texts.PresetDeleted.Say(isChinese, book.Find(presetId)?.Name ?? presetId));
}
