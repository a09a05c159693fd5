using System.Collections.Generic;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using FarmHub.Core;
using UnityEngine;

namespace FarmHub.Adapters;

internal sealed partial class FarmSession
{
    /// <summary>Drain the hook flags: queued sows and a request to tend from presets.</summary>
    private void TakeTendHooks(float now)
    {
        if (TendHooks.HasSows)
        {
            // Each queued pot restarts at zero tries and is due at once.
            foreach (var potId in TendHooks.TakeSows())
            {
                _sowTries[potId] = 0;
                _nextSowAt = now;
            }
        }

        if (TendHooks.TakePatrol())
        {
            var outcome = FarmRun.FromPresets(_game, Book());
            _log($"tend from presets: {outcome}");
            if (FarmMessages.IsWorthShowing(outcome)) Say(FarmMessages.Describe(outcome, IsChinese));
        }

        if (_sowTries.Count > 0 && now >= _nextSowAt) SowQueued(now);
    }

    private void SowQueued(float now)
    {
        // Attempts are 0.5 s apart. With six tries, the last attempt comes about 2.5 s after the
        // first.
        _nextSowAt = now + SowRetrySeconds;

        _sowing.Clear();
        _sowing.AddRange(_sowTries.Keys);
        foreach (var potId in _sowing)
        {
            var outcome = FarmRun.Plant(_game, Book(), new[] { potId });

            var tries = _sowTries[potId] + 1;
            // Only NotEmpty is retried. Any other outcome, or the sixth NotEmpty, ends the pot's
            // queue entry and is reported.
            if (outcome is FarmOutcome.NotEmpty && tries < SowTries)
            {
                _sowTries[potId] = tries;
                continue;
            }

            _sowTries.Remove(potId);
            _log($"replant {potId} from its preset after {tries} tries: {outcome}");
            Say(FarmMessages.Describe(outcome, IsChinese));
        }
    }

    /// <summary>Told per sow: would this one reach the ground?</summary>
    private bool CanSow(long potId)
    {
        // Uses the last completed read, not a fresh one.
        var world = _lastWorld;

        Pot? pot = null;
        if (world is not null)
            for (var index = 0; index < world.Pots.Count; index++)
                if (world.Pots[index].Id == potId) { pot = world.Pots[index]; break; }

        // An unknown pot, an unknown kind or no read at all answers false.
        if (world is null || pot is null
            || !world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind)) return false;

        var preset = Book().PresetFor(world.SaveKey, pot);
        // A new empty dictionary is passed on each call, so nothing is shared with _filled.
        return preset is not null && Picks.Seed(pot, kind, preset, world, new Dictionary<int, int>()) is not null;
    }

    /// <summary>Change the button's badge; only on change, like the HUD.</summary>
    private void SendBadge(int count)
    {
        if (count == _sentBadge) return;
        if (_page.Badge(count)) _sentBadge = count;
    }

    private void Toggle()
    {
        if (_isOpen) Close();
        else Open();
    }

    /// <summary>Opens the window on a fresh read, sending the full view.</summary>
    private void Open()
    {
        _isOpen = true;
        InputGate.Opened(WindowName);
        Show(_game.Read(), isOpening: true);
    }

    /// <summary>Only if the window is open.</summary>
    private void Close()
    {
        // Closing twice, for example by Escape and then a page command, does nothing the second
        // time.
        if (!_isOpen) return;

        _isOpen = false;
        _keyboard.Release();
        InputGate.Closed(WindowName);
        _page.Close();
    }

    /// <summary>Change the page now and read the game on the next step, rather than waiting.</summary>
    private void Redraw()
    {
        if (!_isOpen) return;

        RefreshNow();
    }

    private void RefreshNow()
    {
        // The read is restarted so it does not finish from data gathered before the change.
        _game.RestartRead();
        _phase = Phase.Reading;
        // Pushes the next timed refresh out by the open interval.
        _nextRefreshAt = Now() + OpenRefreshSeconds;
    }

    /// <summary>Cached; a key, hours or robots change clears it.</summary>
    private ViewSettings Settings() =>
        _settings ??= new ViewSettings(_keyName, _rotWarnHours, _isKeepingRobotsStocked);

    /// <summary>
    /// Lay the read out as rows, then either open the window with them or
    /// change it only if they differ from the last ones sent.
    /// </summary>
    private void Show(FarmRead read, bool isOpening)
    {
        var settings = Settings();
        string view;
        switch (read)
        {
            case FarmRead.Ready ready:
                SendCatalog(ready.World.Catalog);
                view = _views.Window(ready.World, Book(), settings, _filled);
                break;

            case FarmRead.NotReady notready:
                view = FarmView.NotReady(Texts.NotReady.Say(IsChinese, notready.Reason), settings);
                break;

            default:
                // A read that is neither ready nor not-ready closes the window.
                Close();
                return;
        }

        if (isOpening)
        {
            // Opening always sends the full view, even if it matches the last one.
            _shownView = view;
            _page.Open(view);
            return;
        }
        if (view == _shownView) return;

        _shownView = view;
        _page.Show(view);
    }

    /// <summary>The pools an open window draws from, sent once per catalogue.</summary>
    private void SendCatalog(FarmCatalog catalog)
    {
        // Compared by reference: a new catalogue is a new object.
        if (ReferenceEquals(catalog, _sentCatalog)) return;
        if (_page.Catalog(CatalogView.Write(catalog))) _sentCatalog = catalog;
    }

    /// <summary>Filled counts belong to one save; a different save clears them.</summary>
    private void ForgetFillsOfOtherSaves(FarmWorld? world)
    {
        if (world is null || world.SaveKey == _filledSave) return;

        _filled.Clear();
        _filledSave = world.SaveKey;
    }

    /// <summary>One timer for both automations; off switches cost nothing.</summary>
    private void RunAuto(float now)
    {
        // Moved forward before any early return, so the checks run at most once every 5 s.
        _nextAutoAt = now + AutoSeconds;

        var world = _lastWorld;
        if (world is null) return;
        var book = Book();
        // No robots and no automatic replant means there is nothing to do.
        if (world.Robots.Count == 0 && !FarmRun.HasAutoReplant(book)) return;

        Picks.NoteFollowing(world, book, _filled);
        if (!FarmRun.HasAutoWork(world, book, now, _retryAt, _isKeepingRobotsStocked, _filled)) return;

        // The automation plants from this read instead of reading again.
        _heldRead.Last = _lastRead;
        FarmOutcome outcome;
        try
        {
            outcome = FarmRun.Auto(_heldRead, book, now, _retryAt, _isKeepingRobotsStocked, _filled);
        }
        finally
        {
            // Cleared even if the automation throws, so later presses read fresh.
            _heldRead.Last = null;
        }

        if (!FarmMessages.IsWorthShowing(outcome)) return;
        Say(FarmMessages.Describe(outcome, IsChinese));
    }

    private bool PanelKeyDown() =>
        Input.GetKeyDown(_panelKey) && GameKeys.IsShiftHeld() == _isPanelKeyShifted;
}
