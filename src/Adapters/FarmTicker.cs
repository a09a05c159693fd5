using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using ExiledToolkit.Web;
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FarmHub.Adapters;

/// <summary>
/// The plugin's pump: one IL2CPP object whose Update() the game calls every frame.
/// </summary>
public sealed class FarmTicker(nint pointer) : MonoBehaviour(pointer)
{
    /// <summary>
    /// Null until set elsewhere. Update does nothing while it is null.
    /// </summary>
    internal static FarmSession? Session;

    // No exception is allowed to leave Update.

    internal static Action<string> Log = _ => { };

    private const int MaxReportedFailures = 20;
    /// <summary>
    /// Keys already logged. It grows to at most MaxReportedFailures entries.
    /// </summary>
    private static readonly HashSet<string> ReportedFailures = new();

    private void Update()
    {
        try
        {
            Session?.Update();
        }
        catch (Exception ex)
        {
            ReportFailure(ex);
        }
    }

    /// <summary>
    /// The first occurrence of each genuinely distinct failure, capped so a
    /// failure that recurs every few frames cannot drown the log either.
    /// The string is allowed to contain the exception's own text: two
    /// different causes are not the same failure.
    /// </summary>
    private static void ReportFailure(Exception ex)
    {
        // For example, "System.NullReferenceException: Object reference not set…". The same type
        // with a different message counts as a separate failure.
        var key = ex.GetType().FullName + ": " + ex.Message;
        // Once 20 keys are stored, nothing new is logged. Repeated keys are always skipped.
        if (ReportedFailures.Count >= MaxReportedFailures || !ReportedFailures.Add(key)) return;

        Log("update failed (each distinct failure reported once): " + ex);
        // Written exactly once, when the twentieth key is added.
        if (ReportedFailures.Count == MaxReportedFailures)
            Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
    }
}
