/*
 * The host example: does what BepInEx and the game's frame loop do for the plugin, and no more.
 * It points BepInEx at a run folder, loads Package Bank when the world has a bank, creates the
 * plugin and calls Load, loads the world file, then runs frames and takes typed commands. What the
 * mod logs is printed as it happens, with one line for each script it runs in the web UI.
 *
 *   dotnet run --project examples/Host -- stubs/world.json [run folder]
 */
using System.Reflection;
using System.Text.Json;
using BepInEx;
using ExiledToolkit;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;
using StandIns;
using UnityEngine;

const int FrameMilliseconds = 50;
const int GameSecondsPerFrame = 10;
const string Call = "if(window.__sldefense){__sldefense.";

var world = Path.GetFullPath(args.Length > 0 ? args[0] : "stubs/world.json");
var run = Path.GetFullPath(args.Length > 1 ? args[1] : "run");
Directory.CreateDirectory(Path.Combine(run, "web"));
var record = Path.Combine(run, "web", "record.js");
File.WriteAllText(record, "");
Paths.BepInExRootPath = Path.Combine(run, "BepInEx");
Application.streamingAssetsPath = Path.Combine(Path.GetDirectoryName(world)!, "StreamingAssets");

if (JsonDocument.Parse(File.ReadAllText(world)).RootElement.TryGetProperty("bank", out _))
    Assembly.Load("PackageBank");
new DefenseManager.Plugin().Load();
World.Load(world, record);
BaseSingleton<WebUILayer>.Instance.Ran += script => Console.WriteLine("page: " + Summary(script));
Console.WriteLine($"host: loaded {world}, page record in {record}");

string? line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    var rest = words.Length > 1 ? words[1] : "";
    switch (words.FirstOrDefault())
    {
        case "frames": Frames(int.Parse(rest)); break;
        case "key": Input.KeysDown.Add(Enum.Parse<KeyCode>(rest, true)); Frames(1); break;
        case "post": BaseSingleton<WebUILayer>.Instance.OnWebMessage(DefenseManager.Core.PageCommand.Prefix + rest); break;
        case "web": BaseSingleton<WebUILayer>.Instance.OnWebMessage(rest); break;
        case "typing": Typing.IsActive = rest == "on"; break;
        case "wave": World.Wave(rest == "on"); break;
        case "zombie": var at = rest.Split(' ').Select(float.Parse).ToArray(); World.ZombieComes(at[0], at[1]); break;
        case "leave": World.ZombiesLeave(); break;
        case "show": Console.WriteLine(World.Describe()); break;
        case "quit": return;
        case null: break;
        default:
            Console.WriteLine("host: commands: frames N | key K | post MESSAGE | web TEXT | typing on|off | wave on|off | zombie X Z | leave | show | quit");
            break;
    }
}

// One frame as Unity plays it: the keys of the frame, every component's Update, the game's part.
static void Frames(int count)
{
    for (var i = 0; i < count; i++)
    {
        Time.frameCount++;
        foreach (var behaviour in MonoBehaviour.Running.ToArray())
            behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        World.Frame(GameSecondsPerFrame);
        Input.KeysDown.Clear();
        Thread.Sleep(FrameMilliseconds);
    }
}

// The page function a script calls, with the start of what it is given.
static string Summary(string script)
{
    var words = script.StartsWith("window.__sldefenseWords=", StringComparison.Ordinal) ? "(with words) " : "";
    var call = script.IndexOf(Call, StringComparison.Ordinal);
    if (call < 0) return $"script of {script.Length} characters";
    var body = script[(call + Call.Length)..script.LastIndexOf("}else{", StringComparison.Ordinal)];
    return words + (body.Length > 200 ? body[..200] + "..." : body);
}
