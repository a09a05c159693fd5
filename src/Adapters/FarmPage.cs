using System;
using ExiledToolkit.Web;
using FarmHub.Core;

namespace FarmHub.Adapters;

/// <summary>
/// The one on-demand web tab: the farm window.
///
/// The toolkit's page owns installing the script and keeping it installed; this class only
/// speaks to it. Close is the page's cancel.
/// </summary>
sealed class FarmPage(Action<string> log)
{
    const string ScriptResource = "FarmHub.page.js";
    const string Global = "window.__slfarmhub";

    readonly WebPage _page = new(typeof(FarmPage).Assembly, ScriptResource, Global, "slmod|farmhub|noscript", log)
    {
        Words = PageWords.Script,
    };

    public void KeepInstalled(float now) => _page.KeepInstalled(now);
    public void Install() => _page.Install();
    public void ForgetWords() => _page.ForgetWords();

    /// <summary>
    /// The JSON goes into the call as raw script, so it must already be a valid expression; the key
    /// name below is plain text and goes through JsText.Literal instead.
    /// </summary>
    public void Open(string viewJson) => _page.Call($"open({viewJson})");
    public void Show(string viewJson) => _page.Call($"setData({viewJson})");

    public void Close() => _page.Call("close()");

    /// <summary>Tells the page whether it is live and which key opens it. False when the surface is gone.</summary>
    public bool Live(bool isLive, string keyName)
        => _page.Call($"live({(isLive ? "true" : "false")},{JsText.Literal(keyName)})");

    /// <summary>The farm's stable words. False when the surface is gone.</summary>
    public bool Catalog(string catalogJson) => _page.Call($"catalog({catalogJson})");

    /// <summary>The HUD's stable part. False when the surface is gone.</summary>
    public bool Hud(string hudJson) => _page.Call($"hud({hudJson})");

    /// <summary>The HUD button badge's number.</summary>
    public bool Badge(int count)
        => _page.Call($"badge({count})");
}
