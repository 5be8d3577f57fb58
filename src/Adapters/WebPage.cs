/*
 * Draws the panel in the game's web UI through the toolkit. Install runs the page script that ships
 * inside the plugin, and KeepInstalled does so once the web UI is there. Every other call runs one
 * function of that script, guarded so that a page without it answers noscript instead, and
 * prefixed with the page's words whenever WordsOnce says the page lacks them. Each call answers
 * whether the web UI took it.
 */
using DefenseManager.Core;
using ExiledToolkit;

namespace DefenseManager.Adapters;

internal enum ToastKind { Info, Failed }

internal sealed class WebPage(Action<string> log)
{
    private const float InstallCheckSeconds = 1f;
    private static readonly string NoScript = JsText.Literal(PageCommand.Prefix + "noscript");
    private static readonly Lazy<string> Script = new(() =>
    {
        using var reader = new StreamReader(typeof(WebPage).Assembly.GetManifestResourceStream("script.js")!);
        return reader.ReadToEnd();
    });

    private readonly WordsOnce _words = new();
    private bool _isInstalled;
    private float _nextInstallAt;

    public void KeepInstalled(float now)
    {
        if (_isInstalled || now < _nextInstallAt) return;
        _nextInstallAt = now + InstallCheckSeconds;
        if (WebUi.IsReady) Install();
    }

    public void Install()
    {
        _isInstalled = WebUi.Run(Script.Value);
        _words.Forget();
        log(_isInstalled ? "page script installed" : "the web UI would not take the page script");
    }

    public void ForgetWords() => _words.Forget();

    public bool Live(bool isLive, string keyName) => Call($"live({Bool(isLive)},{JsText.Literal(keyName)})");

    /// <summary>A null view hides the Layout bar.</summary>
    public bool Layout(string? view) => Call($"layout({view ?? "null"})");

    public bool Open(string view) => Call($"open({view})");

    public bool Show(string view) => Call($"show({view})");

    public bool Close() => Call("close()");

    public bool Status(string message, bool isOpen, ToastKind kind) =>
        Call($"status({JsText.Literal(message)},{Bool(isOpen)},{JsText.Literal(kind == ToastKind.Failed ? "failed" : "info")})");

    private bool Call(string call)
    {
        var isChinese = GameLanguage.IsChinese();
        var words = _words.Prefix(isChinese);
        var isTaken = WebUi.Run($"{words}if(window.__sldefense){{__sldefense.{call}}}else{{webLayer.send({NoScript})}}");
        if (isTaken && words.Length > 0) _words.Sent(isChinese);
        return isTaken;
    }

    private static string Bool(bool value) => value ? "true" : "false";
}
