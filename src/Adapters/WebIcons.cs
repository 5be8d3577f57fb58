/*
 * Finds the pictures of the game's web UI, on a background thread: every image file under the web
 * folder in the streaming assets, by its path relative to that folder, which is how the page asks
 * for it.
 */
using DefenseManager.Core;
using UnityEngine;

namespace DefenseManager.Adapters;

internal static class WebIcons
{
    private static readonly string[] Pictures = [".png", ".jpg", ".jpeg", ".webp"];

    public static Task<(IconIndex Index, string Source)> StartScan() => Task.Run(() =>
    {
        var root = Path.Combine(Application.streamingAssetsPath, "web");
        var paths = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Where(path => Pictures.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
            .Select(path => Path.GetRelativePath(root, path).Replace('\\', '/'))
            .ToList();
        return (IconIndex.Build(paths), $"{paths.Count} web icons found in {root}");
    });
}
