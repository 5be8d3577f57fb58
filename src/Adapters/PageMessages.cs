/*
 * Takes the panel's messages out of the game's web layer. A Harmony prefix on the layer's entry for
 * page messages parses each message of ours into a PageCommand, queues it for the session and keeps
 * it from the game; every other message passes on to the game unchanged.
 */
using System.Collections.Concurrent;
using DefenseManager.Core;
using GameCore.HotUpdate.ReduxUI;
using HarmonyLib;

namespace DefenseManager.Adapters;

internal static class PageMessages
{
    /// <summary>The page may post from another thread than the game's, so the queue is concurrent.</summary>
    private static readonly ConcurrentQueue<PageCommand> Waiting = new();

    public static void Apply(Harmony harmony, Action<string> log)
    {
        try
        {
            harmony.Patch(AccessTools.Method(typeof(WebUILayer), nameof(WebUILayer.OnWebMessage)),
                prefix: new HarmonyMethod(typeof(PageMessages), nameof(TakeOurs)));
            log("page messages are read");
        }
        catch (Exception ex)
        {
            log($"{HookFailure.Prefix} WebUILayer.OnWebMessage, the panel cannot be used: {ex.Message}");
        }
    }

    public static bool TryTake(out PageCommand command) => Waiting.TryDequeue(out command);

    // Returning false keeps our message from the game.
    private static bool TakeOurs(string message)
    {
        if (!PageCommand.IsOurs(message)) return true;
        Waiting.Enqueue(PageCommand.Parse(message));
        return false;
    }
}
