using System.Collections.Generic;

namespace FarmHub.Core;

// An edited seed list: the preset, plus the item ids it uses.
public sealed record PresetEdit(FarmPreset Preset, IReadOnlyList<string> Uses);
