// Stand-in for ExiledToolkit's web layer and the game's web view behind it. The web view runs no
// script here: it prints each script it receives, remembers which page globals are installed,
// and hands messages the page would log (posted by the host) to the mailboxes that listen.
using System.Reflection;
using ExiledToolkit.Game;

namespace ExiledToolkit.Web
{
    /// <summary>The game's web view.</summary>
    public static class WebView
    {
        private static readonly HashSet<string> Globals = new();

        /// <summary>False while the game shows no web surface.</summary>
        public static bool HasSurface { get; set; } = true;

        public static bool Has(string global) => Globals.Contains(global);

        public static void Run(string script) => Console.WriteLine("web> " + script);

        /// <summary>Runs a page script that defines its global.</summary>
        public static void Install(string global, string script)
        {
            Globals.Add(global);
            Console.WriteLine($"web> [{global} installed, {script.Length} characters]");
        }

        /// <summary>The page reloads: every installed global is gone.</summary>
        public static void Reload() => Globals.Clear();
    }

    /// <summary>One installed page script and its calls.</summary>
    public sealed class WebPage(Assembly assembly, string resource, string global, string noScriptMessage, Action<string> log)
    {
        private const float CheckSeconds = 3f;
        private bool? _wordsSentInChinese;
        private float _nextCheckAt;

        /// <summary>The words script for a language, run before the page script and on each language change.</summary>
        public Func<bool, string>? Words { get; init; }

        public void Install()
        {
            using var stream = assembly.GetManifestResourceStream(resource);
            if (stream is null)
            {
                log($"page script {resource} is missing from {assembly.GetName().Name}");
                return;
            }
            var script = new StreamReader(stream).ReadToEnd();
            _wordsSentInChinese = null;
            SendWords();
            WebView.Install(global, script);
        }

        /// <summary>Reinstalls the script every few seconds if the page lost it.</summary>
        public void KeepInstalled(float now)
        {
            if (now < _nextCheckAt) return;
            _nextCheckAt = now + CheckSeconds;
            if (WebView.HasSurface && !WebView.Has(global)) Install();
        }

        public void ForgetWords() => _wordsSentInChinese = null;

        /// <summary>Calls the page's global; false when there is no surface or no script to call.</summary>
        public bool Call(string call)
        {
            if (!WebView.HasSurface) return false;
            if (!WebView.Has(global))
            {
                PageInbox.Post(noScriptMessage);
                return false;
            }
            SendWords();
            WebView.Run($"{global}.{call}");
            return true;
        }

        private void SendWords()
        {
            var isChinese = GameLanguage.IsChinese();
            if (Words is null || _wordsSentInChinese == isChinese || !WebView.HasSurface) return;
            WebView.Run(Words(isChinese));
            _wordsSentInChinese = isChinese;
        }
    }

    public static class JsText
    {
        /// <summary>The text as a JavaScript string literal.</summary>
        public static string Literal(string text) => System.Text.Json.JsonSerializer.Serialize(text);
    }

    /// <summary>Where the page's console messages arrive.</summary>
    public static class PageInbox
    {
        private static readonly List<(string Prefix, PageMailbox Mailbox)> Listeners = new();

        public static PageMailbox Listen(string prefix)
        {
            var mailbox = new PageMailbox();
            lock (Listeners) Listeners.Add((prefix, mailbox));
            return mailbox;
        }

        /// <summary>A message the page logged.</summary>
        public static void Post(string message)
        {
            lock (Listeners)
                foreach (var (prefix, mailbox) in Listeners)
                    if (message.StartsWith(prefix, StringComparison.Ordinal)) mailbox.Put(message);
        }
    }

    public sealed class PageMailbox
    {
        private readonly Queue<string> _messages = new();

        internal void Put(string message)
        {
            lock (_messages) _messages.Enqueue(message);
        }

        public bool TryTake(out string message)
        {
            lock (_messages) return _messages.TryDequeue(out message!);
        }
    }

    /// <summary>A page's hold on the keyboard while one of its text boxes has focus.</summary>
    public sealed class WebKeyboard
    {
        internal static int Claims;

        public bool IsClaimed { get; private set; }

        public void Claim()
        {
            if (IsClaimed) return;
            IsClaimed = true;
            Claims++;
        }

        public void Release()
        {
            if (!IsClaimed) return;
            IsClaimed = false;
            Claims--;
        }
    }

    /// <summary>Icon names mapped to what the page can show.</summary>
    public sealed class IconIndex(IReadOnlySet<string> names)
    {
        public static readonly IconIndex Empty = new(new HashSet<string>());

        /// <summary>The page's address of the icon, or an empty text when there is none.</summary>
        public string Resolve(string? name) => name is not null && names.Contains(name) ? "icons/" + name + ".png" : "";
    }

    public static class WebIcons
    {
        /// <summary>Looks through the web view's icon folder off the game's thread.</summary>
        public static Task<(IconIndex, string)> StartScan() => Task.Run(() =>
        {
            var folder = Path.Combine(BepInEx.Paths.BepInExRootPath, "..", "icons");
            var names = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*.png").Select(Path.GetFileNameWithoutExtension).OfType<string>().ToHashSet()
                : new HashSet<string>();
            return (new IconIndex(names), $"web icons: {names.Count}");
        });
    }
}
