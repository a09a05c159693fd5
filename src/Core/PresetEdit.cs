using System.Collections.Generic;

namespace FarmHub.Core;

// An edited preset, plus the uses (all, floors, rooms) it is to cover.
public sealed record PresetEdit(FarmPreset Preset, IReadOnlyList<string> Uses);
