using System;
using System.Collections.Generic;
using System.Diagnostics;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using ExiledToolkit.Web;
using FarmHub.Core;
using UnityEngine;

namespace FarmHub.Adapters;

/// <summary>Drives one chosen save: keeps it, fills it, replies.</summary>
internal sealed partial class FarmSession
{
    /// <summary>
    /// Process-wide start mark; Now() counts seconds from here.
    /// </summary>
    private static readonly long StartedAt = Stopwatch.GetTimestamp();

    /// <summary>
    /// Stopwatch ticks converted to seconds, e.g. a difference of 3 × Frequency ticks gives 3.0. It
    /// is unaffected by Unity's time scale.
    /// </summary>
    private static float Now() => (float)((double)(Stopwatch.GetTimestamp() - StartedAt) / Stopwatch.Frequency);

    private static readonly Func<bool> IsTypingAnywhere = () => ExiledToolkit.Typing.IsActive;

    private static bool IsChinese => GameLanguage.IsChinese();

    private const float OpenRefreshSeconds = 1f;
    private const float ClosedRefreshSeconds = 2f;
    private const float AutoSeconds = 5f;
    private const float SowRetrySeconds = 0.5f;
    private const int SowTries = 6;

    private const string WindowName = "FarmHub.window";

    private enum Phase
    {
        Idle,
        Reading,
        Hud,
        Window,
        Auto,
    }

    /// <summary>
    /// Wraps GameFarm so the automation can plant from the read it already holds instead of reading
    /// the game again.
    /// </summary>
    private sealed class HeldRead : IFarmGame
    {
        private readonly GameFarm _game;
        public HeldRead(GameFarm game) => _game = game;

        // Set while the automation runs: the read already taken is reused,
        // and Plant then re-checks that the pot is still plantable.
        public FarmRead? Last { get; set; }

        /// <summary>
        /// With no held read, this falls through to a fresh read.
        /// </summary>
        public FarmRead? Read() => Last ?? _game.Read();

        /// <summary>
        /// The pot is re-checked only when a held read is used, because that read may be older than
        /// the pot's current state.
        /// </summary>
        public bool Plant(long potId, int plantId, int seedCount, int seedItemId, int fertId) =>
            (Last is null || _game.IsStillPlantable(potId))
            && _game.Plant(potId, plantId, seedCount, seedItemId, fertId);

        public bool Fertilize(long potId, int fertId) => _game.Fertilize(potId, fertId);
        public bool Tend(long potId, TendAction action) => _game.Tend(potId, action);
        public bool TendAll() => _game.TendAll();

        public bool SetRobotTier(long robotId, int tier, int seedId, int fertId) =>
            _game.SetRobotTier(robotId, tier, seedId, fertId);
    }

    private readonly GameFarm _game;
    private readonly HeldRead _heldRead;
    private readonly FarmPage _page;
    private readonly PresetStore _presets;
    private readonly PageMailbox _messages = PageInbox.Listen("slmod|farmhub|");
    private readonly WebKeyboard _keyboard = new();
    /// <summary>
    /// Next allowed attempt time per id, passed to the automation.
    /// </summary>
    private readonly Dictionary<long, float> _retryAt = new();
    /// <summary>
    /// Queued replant pots, mapped to the number of attempts made so far.
    /// </summary>
    private readonly Dictionary<long, int> _sowTries = new();
    /// <summary>
    /// Per robot and tier, for one save only: another save clears it.
    /// </summary>
    private readonly Dictionary<(long Robot, int Tier), int> _filled = new();
    /// <summary>
    /// Scratch copy of _sowTries keys, so entries can be removed while iterating.
    /// </summary>
    private readonly List<long> _sowing = new();
    private readonly ViewCache _views = new();
    private readonly Action<int> _saveRotWarn;
    private readonly Action<bool> _saveRobots;
    private readonly Action<bool> _saveFromPresets;
    private readonly Action<string> _log;
    private string? _filledSave;
    private readonly Func<bool> _isPanelKeyDown;

    private KeyCode _panelKey;
    private bool _isPanelKeyShifted;
    private string _keyName = "";
    private int _rotWarnHours = 12;
    private bool _isKeepingRobotsStocked;
    private bool _isTendFromPresets;
    private ViewSettings? _settings;
    private bool _isOpen;
    private FarmCatalog? _sentCatalog;
    private int? _sentBadge;
    private bool? _sentLive;
    private string _shownView = "";
    private string _sentHud = "";
    private float _nextRefreshAt;
    private float _nextAutoAt;
    private float _nextSowAt;
    private Phase _phase;
    private FarmRead? _lastRead;
    private FarmWorld? _lastWorld;

    public FarmSession(
        GameFarm game, FarmPage page, PresetFileOnDisk file,
        Action<int> saveRotWarn, Action<bool> saveRobots, Action<bool> saveFromPresets, Action<string> log)
    {
        _game = game;
        _heldRead = new HeldRead(game);
        _page = page;
        _presets = new PresetStore(file, () => Texts.FirstPresetName.Pick(IsChinese), log);
        _saveRotWarn = saveRotWarn;
        _saveRobots = saveRobots;
        _saveFromPresets = saveFromPresets;
        _log = log;
        // The method group is turned into a delegate once here, not on every key press.
        _isPanelKeyDown = PanelKeyDown;
        TendHooks.CanSow = CanSow;
    }

    /// <summary>Adopt the just-loaded save's settings.</summary>
    public void UseSettings(KeyCode panelKey, bool isPanelKeyShifted, int rotWarnHours, bool isKeepingRobotsStocked, bool isTendFromPresets)
    {
        _panelKey = panelKey;
        _isPanelKeyShifted = isPanelKeyShifted;
        // For example, F7 with Shift gives "Shift+F7". KeyCode.None gives an empty name.
        _keyName = panelKey == KeyCode.None ? "" : (isPanelKeyShifted ? "Shift+" : "") + panelKey;
        GameKeys.UsePanelKey(panelKey, isPanelKeyShifted);
        _rotWarnHours = rotWarnHours;
        _isKeepingRobotsStocked = isKeepingRobotsStocked;
        _isTendFromPresets = isTendFromPresets;
        TendHooks.IsOn = isTendFromPresets;

        // Clearing what was sent makes the next cycle resend the HUD, badge, button and view with
        // the new key name and settings.
        _settings = null;
        _sentHud = "";
        _sentLive = default;
        _sentBadge = default;
        _shownView = "";
    }

    public void Update()
    {
        var now = Now();

        // Only checked between read cycles.
        if (_phase == Phase.Idle) _page.KeepInstalled(now);
        TakeMessages();
        TakeTendHooks(now);

        // Hotkeys are ignored while the page holds the keyboard or the game is taking text.
        if (!_keyboard.IsClaimed && !GameKeys.IsGameTyping && Input.anyKeyDown)
        {
            // Returning skips Step for this frame.
            if (Hotkey.Fires(_panelKey != KeyCode.None, _isPanelKeyDown, IsTypingAnywhere)) { Toggle(); return; }
            if (_isOpen && Input.GetKeyDown(KeyCode.Escape)) { Close(); return; }
        }

        Step(now);
    }

    /// <summary>
    /// One phase per frame, so reading, HUD, window and automation work never land in the same
    /// frame. Reading may take several frames.
    /// </summary>
    private void Step(float now)
    {
        switch (_phase)
        {
            case Phase.Idle:
                if (now < _nextRefreshAt) return;
                // The interval counts from leaving Idle: 1 s while the window is open, 2 s while
                // it is closed.
                _nextRefreshAt = now + (_isOpen ? OpenRefreshSeconds : ClosedRefreshSeconds);
                _phase = Phase.Reading;
                return;

            case Phase.Reading:
                var read = _game.AdvanceRead();
                // Null means the read is still in progress, so the phase stays on Reading.
                if (read is null) return;

                _lastRead = read;
                // A read that is not ready leaves the world null, which hides the HUD button.
                _lastWorld = (read as FarmRead.Ready)?.World;

                // Runs before anything below reads _filled.
                ForgetFillsOfOtherSaves(_lastWorld);
                SendLive(_lastWorld is not null);
                _phase = Phase.Hud;
                return;

            case Phase.Hud:
                SendHud(_lastWorld);
                _phase = Phase.Window;
                return;

            case Phase.Window:
                // The phase advances before Show, so an exception cannot retry the same step every
                // frame.
                _phase = Phase.Auto;
                if (_isOpen && _lastRead is not null) Show(_lastRead, isOpening: false);
                return;

            case Phase.Auto:
                // Set before RunAuto for the same reason.
                _phase = Phase.Idle;
                if (now >= _nextAutoAt) RunAuto(now);
                return;
        }
    }

    private void TakeMessages()
    {
        while (_messages.TryTake(out var raw))
        {
            // Messages that do not parse are dropped.
            if (PageCommand.Parse(raw) is { } command) HandleSafely(command);
        }
    }

    private void Handle(PageCommand command)
    {
        switch (command)
        {
            case PageCommand.Toggle:
                Toggle();
                return;

            case PageCommand.Close:
                Close();
                return;

            // The page was reloaded, so everything sent to it is forgotten and resent, an open
            // window opened again, and no text field on it holds the keyboard any more. A zero
            // refresh time starts a read on the next Idle step.
            case PageCommand.Ready:
                _log("page script ready");
                _page.ForgetWords();
                _keyboard.Release();
                _sentLive = default;
                _sentBadge = default;
                _sentCatalog = null;
                _sentHud = "";
                _shownView = "";
                _nextRefreshAt = 0;
                if (_isOpen) Show(_game.Read(), isOpening: true);
                return;

            case PageCommand.NoScript:
                _page.Install();
                return;

            case PageCommand.Note note:
                _log("page: " + note.Text);
                return;

            case PageCommand.Focus focus:
                // A claimed keyboard blocks the panel hotkey and Escape in Update.
                if (focus.IsTyping) _keyboard.Claim();
                else _keyboard.Release();
                return;

            case PageCommand.Plant plant:
                Press("plant", () => FarmRun.Plant(_game, Book(), plant.PotIds));
                return;

            case PageCommand.Fertilize fertilize:
                Press("fertilize", () => FarmRun.Fertilize(_game, Book(), fertilize.PotIds));
                return;

            case PageCommand.Tend tend:
                Press($"tend {tend.PotId}", () => FarmRun.Tend(_game, tend.PotId));
                return;

            case PageCommand.TendAll:
                Press("tend all", () => FarmRun.TendAll(_game, Book()));
                return;

            case PageCommand.RobotTier robot:
                Press($"robot {robot.RobotId} tier {robot.Tier}",
                    () => FarmRun.SetRobotTier(_game, robot.RobotId, robot.Tier, robot.SeedId, robot.FertId, _filled));
                return;
            
            case PageCommand.Assign assign:
                Keep(BookEdits.Assign(Book(), SaveSlot.CurrentKey(), assign, IsChinese));
                return;
                
            case PageCommand.SavePreset save:
                Keep(BookEdits.SavePreset(Book(), save.Json, IsChinese));
                return;

            case PageCommand.DeletePreset delete:
                Keep(BookEdits.DeletePreset(Book(), delete.PresetId, IsChinese));
                return;
                
            case PageCommand.RotWarn rot:
                _rotWarnHours = rot.Hours;
                // The cached ViewSettings holds the hours, so it is rebuilt.
                _settings = null;
                _saveRotWarn(rot.Hours);
                Say(Texts.RotWarnSet.Say(IsChinese, rot.Hours));
                return;
                
            case PageCommand.Robots robots:
                _isKeepingRobotsStocked = robots.IsKeepingStocked;
                _settings = null;
                _saveRobots(robots.IsKeepingStocked);
                Say((robots.IsKeepingStocked ? Texts.RobotsOn : Texts.RobotsOff).Pick(IsChinese));
                return;
                
            case PageCommand.FromPresets fromPresets:
                // ViewSettings does not hold this flag, so the cache stays. The HUD depends on it
                // and is resent.
                _isTendFromPresets = fromPresets.IsOn;
                TendHooks.IsOn = fromPresets.IsOn;
                _saveFromPresets(fromPresets.IsOn);
                Say((fromPresets.IsOn ? Texts.FromPresetsOn : Texts.FromPresetsOff).Pick(IsChinese));
                SendHud(_lastWorld);
                return;

            default:
                // Every command type must have a case here.
                throw new InvalidOperationException("unhandled page command " + command);
        }
    }

    /// <summary>Handle, with a throw logged and Texts.Failed said.</summary>
    private void HandleSafely(PageCommand command)
    {
        try { Handle(command); }
        catch (Exception ex)
        {
            _log($"page command {command} failed: {ex}");
            Say(Texts.Failed.Pick(IsChinese));
        }
    }

    /// <summary>Run one press, log its outcome and say it; a throw is HandleSafely's.</summary>
    private void Press(string name, Func<FarmOutcome> press)
    {
        var outcome = press();
        _log($"{name}: {outcome}");
        Say(FarmMessages.Describe(outcome, IsChinese));
    }

    /// <summary>Keep an edited book in the file, and say the edit or why it was not kept.</summary>
    private void Keep(BookEdit edit) => Say(_presets.Keep(edit.Book) switch
    {
        KeepResult.Saved => edit.Message,
        KeepResult.NotRead => Texts.NotRead.Pick(IsChinese),
        _ => Texts.NotSaved.Pick(IsChinese),
    });

    /// <summary>Shows the message to the player, labelled as this mod's.</summary>
    private static void Status(string message) => GameNotice.Show(Texts.Source.Pick(IsChinese), message);

    private PresetBook Book() => _presets.Book();

    /// <summary>Log a message, show it as the status and redraw.</summary>
    private void Say(string message)
    {
        _log(message);
        Status(message);
        Redraw();
    }

    /// <summary>Show or hide the HUD button; sent only on change.</summary>
    private void SendLive(bool isLive)
    {
        // _sentLive starts null, so the first call always sends.
        if (isLive == _sentLive) return;
        // Remembered only if the page accepted it. Otherwise the next read cycle tries again.
        if (_page.Live(isLive, _keyName)) _sentLive = isLive;
        _log($"HUD button {(isLive ? "shown" : "hidden")}");
    }

    /// <summary>The HUD rows plus the button's badge; each sent only on change.</summary>
    private void SendHud(FarmWorld? world)
    {
        string hud;
        int badge;
        if (world is null)
        {
            (hud, badge) = (HudView.NotReady(), 0);
        }
        else
        {
            SendCatalog(world.Catalog);
            (hud, badge) = _views.Hud(world, Book(), _rotWarnHours, _isTendFromPresets);
        }

        SendBadge(badge);
        if (hud == _sentHud) return;
        // Same rule as the button: remembered only once the page accepts it.
        if (_page.Hud(hud)) _sentHud = hud;
    }
}
