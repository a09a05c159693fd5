namespace FarmHub.Core;

/// <summary>
/// A preset book with its rows edited, and the reason for the edit. Cutting one pot's
/// row and clearing the whole floor are edits too, so each owns its book.
/// </summary>
/// <param name="Book">The book with the edit applied.</param>
/// <param name="Message">What the player is shown.</param>
public sealed record BookEdit(PresetBook Book, string Message);
