/*
 * The example host: plays the game and MelonLoader for the mod. It builds the scene, loads the mod
 * and any other mod assemblies named on its command line, loads a first scene as the game does when
 * it starts, runs about 60 frames a second and reads commands from standard input between frames:
 * the menu (menu, open, press, back), show, scene and quit.
 *
 *   dotnet run --project example -- [--names <file>] [--mic <folder>] [<mod.dll> ...]
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using BoneLib.BoneMenu;
using Example;
using UnityEngine;

const double FrameSeconds = 1.0 / 60.0;

var namesFile = Path.Combine(AppContext.BaseDirectory, "avatar.txt");
var mods = new List<Assembly>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--names" && i + 1 < args.Length)
        namesFile = args[++i];
    else if (args[i] == "--mic" && i + 1 < args.Length)
        Microphone.DeviceFolder = Path.GetFullPath(args[++i]);
    else
        mods.Add(Assembly.LoadFrom(Path.GetFullPath(args[i])));
}

var scene = new Scene(File.ReadAllLines(namesFile).Select(line => line.Trim()).Where(line => line.Length > 0));
Scene.LoadMods(mods);
// The game loads its first scene right after MelonLoader has initialized the melons.
Scene.LoadScene("scene");
Menu.OpenPage(Page.Root);
Console.WriteLine("Commands: menu, open <n>, press <n> [-], back, show, scene, quit");
PrintPage();

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
        commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
var last = clock.Elapsed.TotalSeconds;
while (true)
{
    while (commands.TryTake(out var command))
    {
        if (!Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            return;
    }
    var now = clock.Elapsed.TotalSeconds;
    scene.Frame((float)(now - last));
    last = now;
    var wait = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
    if (wait > 0)
        Thread.Sleep(TimeSpan.FromSeconds(wait));
}

bool Run(string[] words)
{
    if (words.Length == 0)
        return true;
    var elements = Menu.CurrentPage.Elements;
    var index = words.Length > 1 && int.TryParse(words[1], out var number) ? number - 1 : -1;
    switch (words[0])
    {
        case "quit":
            return false;
        case "menu":
            PrintPage();
            break;
        case "back":
            Menu.OpenParentPage();
            PrintPage();
            break;
        case "open" when index >= 0 && index < elements.Count && elements[index] is PageLinkElement link:
            Menu.OpenPage(link.Page);
            PrintPage();
            break;
        case "press" when index >= 0 && index < elements.Count:
            elements[index].Press(words.Length > 2 && words[2] == "-");
            PrintPage();
            break;
        case "show":
            Console.WriteLine(scene.Show());
            break;
        case "scene":
            Scene.LoadScene("scene");
            Console.WriteLine("Scene loaded.");
            break;
        default:
            Console.WriteLine("Commands: menu, open <n>, press <n> [-], back, show, scene, quit");
            break;
    }
    return true;
}

void PrintPage()
{
    var page = Menu.CurrentPage;
    Console.WriteLine($"== {page.Name} ==");
    for (var i = 0; i < page.Elements.Count; i++)
    {
        var element = page.Elements[i];
        var parts = new[] { element.ElementName, element.Display, element.ElementColor.Equals(Color.green) ? "(green)" : "" };
        Console.WriteLine($"  {i + 1}. " + string.Join(' ', parts.Where(part => part.Length > 0)));
    }
}
