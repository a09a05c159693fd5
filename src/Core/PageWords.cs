using System.Linq;
using ExiledToolkit.Kit;
using ExiledToolkit.Web;

namespace FarmHub.Core;

// Every word of the web gui, in English or in Chinese, as the script
// the page reads them from.
public static class PageWords
{
    /// <summary>
    /// Both scripts are built once, when the class is first used; Script only picks one and never
    /// rebuilds it.
    /// </summary>
    private static readonly string English = Statement(false);
    private static readonly string Chinese = Statement(true);

    public static string Script(bool isChinese) => isChinese ? Chinese : English;

    private static string Statement(bool isChinese) =>
        "window.__slfarmhubWords={"
        + string.Join(",", from word in Texts.Page
                           select JsText.Literal(word.Id) + ":"
                                + JsText.Literal(word.Text.Pick(isChinese)))
        + "};";
}
