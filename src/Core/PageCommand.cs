/*
 * Turns prefixed string messages from the page into a closed set of typed command records. Parse
 * checks the prefix with IsOurs and strips it. It takes the two free-text commands whole, then
 * splits the rest on '|' and matches on the command name together with the field count. TryId,
 * TryCount and TryIds check the arguments, and any message that misses every pattern or guard
 * yields null rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace FarmHub.Core;

/// <summary>
/// A decoded command sent from the page.
/// </summary>
public abstract record PageCommand
{
    /// <summary>
    /// A private constructor means only the nested records can derive, so the set of commands a
    /// caller can receive is fixed to those declared here.
    /// </summary>
    private PageCommand() { }

    /// <summary>
    /// The comparison is ordinal, so culture cannot change the match, and a null message counts as
    /// not ours.
    /// </summary>
    public static bool IsOurs(string message) => message != null && message.StartsWith(Prefix, StringComparison.Ordinal);

    /// <summary>Null when the string is not one of ours.</summary>
    public static PageCommand Parse(string message)
    {
        if (!IsOurs(message)) return null;
        var rest = message.Substring(Prefix.Length);

        // The save preset's payload is the whole settings object, commas and
        // all, so it has to be taken before anything is split.
        if (rest.StartsWith("savepreset|", StringComparison.Ordinal))
            return new SavePreset(rest.Substring("savepreset|".Length));

        // Diagnostic text is free-form like the preset payload, so it is also taken whole;
        // "diag|a|b" becomes Note("a|b").
        if (rest.StartsWith("diag|", StringComparison.Ordinal))
            return new Note(rest.Substring("diag|".Length));

        var parts = rest.Split('|');
        // Matching on the field count as well as the name rejects extra or missing fields, so
        // "toggle|x" falls through to null.
        switch ((parts[0], parts.Length))
        {
            case ("toggle", 1): return new Toggle();
            case ("close", 1): return new Close();
            case ("ready", 1): return new Ready();
            case ("noscript", 1): return new NoScript();

            case ("focus", 2) when parts[1] is "0" or "1":
                return new Focus(parts[1] == "1");

            // No ids means "every empty pot".
            case ("plantall", 1): return new Plant(null);
            case ("plant", 2) when TryIds(parts[1], out var plant):
                return new Plant(plant);

            case ("fertall", 1): return new Fertilize(null);
            case ("fert", 2) when TryIds(parts[1], out var fert):
                return new Fertilize(fert);

            case ("tend", 2) when TryId(parts[1], out var tend): return new Tend(tend);
            case ("tendall", 1): return new TendAll();

            case ("assign", 3) when TryIds(parts[2], out var assign):
                return new Assign(parts[1], assign);

            // An empty id is refused, so "deletepreset|" yields null rather than a command with a
            // blank id.
            case ("deletepreset", 2) when parts[1].Length > 0: return new DeletePreset(parts[1]);

            // NumberStyles.None rejects signs, spaces and separators, and the guard keeps the
            // value from 1 to 96, so "0" or "97" yields null.
            case ("rotwarn", 2) when int.TryParse(parts[1], System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var hours) && hours is >= 1 and <= 96:
                return new RotWarn(hours);

            case ("robots", 2) when parts[1] is "0" or "1":
                return new Robots(parts[1] == "1");

            case ("frompresets", 2) when parts[1] is "0" or "1":
                return new FromPresets(parts[1] == "1");

            // TryCount rejects signs, so tier ends up 0, 1 or 2 and the seed and fertilizer ids
            // cannot be negative.
            case ("robottier", 5)
                when TryId(parts[1], out var robot)
                && TryCount(parts[2], out var tier) && tier is <= 2
                && TryCount(parts[3], out var seed)
                && TryCount(parts[4], out var fert):
                return new RobotTier(robot, tier, seed, fert);
        }
        return null;
    }

    public const string Prefix = "slmod|farmhub|";

    private static bool TryId(string text, out long id)
    {
        // Unlike counts, ids may carry a sign, so "-5" parses to -5.
        return long.TryParse(text, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out id);
    }

    private static bool TryCount(string text, out int count)
    {
        return int.TryParse(text, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out count);
    }

    private static bool TryIds(string text, out IReadOnlyList<long> ids)
    {
        var list = new List<long>();
        // Empty entries are skipped, so "1,,2," gives [1, 2]. One bad entry fails the whole list.
        foreach (var part in text.Split(',', StringSplitOptions.None))
        {
            if (part.Length == 0) continue;
            if (!TryId(part, out var id)) { ids = list; return false; }
            list.Add(id);
        }
        ids = list;
        // A list with no ids fails, so "plant|" yields null instead of meaning every pot, which
        // only "plantall" asks for.
        return list.Count > 0;
    }

    /// <summary>The panel opening or closing.</summary>
    public sealed record Toggle : PageCommand;
    public sealed record Close : PageCommand;
    public sealed record Ready : PageCommand;
    public sealed record NoScript : PageCommand;
    /// <summary>Null ids means every empty pot; a list is just those pots.</summary>
    public sealed record Plant(IReadOnlyList<long> PotIds) : PageCommand;
    public sealed record Fertilize(IReadOnlyList<long> PotIds) : PageCommand;
    public sealed record Tend(long PotId) : PageCommand;
    public sealed record TendAll : PageCommand;
    public sealed record Assign(string PresetId, IReadOnlyList<long> PotIds) : PageCommand;
    public sealed record SavePreset(string Json) : PageCommand;
    public sealed record DeletePreset(string PresetId) : PageCommand;
    public sealed record RotWarn(int Hours) : PageCommand;
    public sealed record Robots(bool IsKeepingStocked) : PageCommand;
    public sealed record FromPresets(bool IsOn) : PageCommand;
    public sealed record RobotTier(long RobotId, int Tier, int SeedId, int FertId) : PageCommand;
    public sealed record Note(string Text) : PageCommand;
    public sealed record Focus(bool IsTyping) : PageCommand;
}
