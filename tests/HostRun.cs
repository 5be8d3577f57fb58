/*
 * Runs the README's start, the host example, as a process of its own on a world file, feeding it
 * typed commands, and keeps what it printed and the run folder it left. A process of its own gives
 * each run fresh statics and patches, as a fresh game start does.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DefenseManager.Tests;

internal sealed class HostRun
{
    private static readonly string Root = FindRoot();

    private HostRun(string folder, string output)
    {
        Folder = folder;
        Output = output;
        Scripts = File.ReadAllLines(Path.Combine(folder, "web", "record.js"))
            .Select(line => JsonSerializer.Deserialize<string>(line["__replay(".Length..^2])!).ToArray();
    }

    /// <summary>The run folder: BepInEx's root, config and log are under it.</summary>
    public string Folder { get; }

    /// <summary>Everything the host printed: the mod's log, page calls, the game's own lines.</summary>
    public string Output { get; }

    public string ConfigFile => Path.Combine(Folder, "BepInEx", "config", "com.dev.survivallog.defensemanager.cfg");
    public string PowerFile => Path.Combine(Folder, "BepInEx", "config", "com.dev.survivallog.defensemanager.power.txt");

    /// <summary>A copy of the sample world, changed as asked, beside the stand-in's web art.</summary>
    public static string World(Action<JsonObject>? change = null)
    {
        var world = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "world.json")))!.AsObject();
        change?.Invoke(world);
        var folder = Directory.CreateTempSubdirectory("dm-world-").FullName;
        Directory.CreateSymbolicLink(Path.Combine(folder, "StreamingAssets"), Path.Combine(Root, "stubs", "StreamingAssets"));
        var path = Path.Combine(folder, "world.json");
        File.WriteAllText(path, world.ToJsonString());
        return path;
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("dm-run-").FullName;

    /// <summary>Starts the host on a world in a run folder, types the commands, and waits for it to end.</summary>
    public static HostRun Start(string world, string folder, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Host.dll"), world, folder },
        };
        using var host = Process.Start(start)!;
        var errors = host.StandardError.ReadToEndAsync();
        host.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        if (!host.WaitForExit(TimeSpan.FromMinutes(2))) host.Kill();
        return new HostRun(folder, output + errors.Result);
    }

    public static HostRun StartOnSample(params string[] commands) => Start(World(), NewFolder(), commands);

    /// <summary>The lines that contain the text, in order.</summary>
    public string[] Lines(string text) => Output.Split('\n').Where(line => line.Contains(text)).ToArray();

    /// <summary>Every script the mod ran in the web UI, whole, from the page record of this run.</summary>
    public string[] Scripts { get; }

    /// <summary>The last line that show printed for a defense.</summary>
    public string Defense(long id) => Output.Split('\n').Last(line => line.StartsWith($"defense {id} ", StringComparison.Ordinal));

    /// <summary>The status toasts the page was sent, in order.</summary>
    public string[] Statuses => Lines("status(\"");

    private static string FindRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "DefenseManager.slnx"))) folder = folder.Parent!;
        return folder.FullName;
    }
}
