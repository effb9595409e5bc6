// The host's part and no more: BepInEx loads the plug-in, the game hands it the content packs read
// from the file, builds its survivor catalog and opens the lobby; then the player clicks folders.
// Usage: Example <survivors file> <folder id>...
using System.Globalization;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using RoR2.UI;
using UnityEngine;

// Drives the SurvivorFolders plug-in from the command line the way the game would. It adds the
// plug-in, fills ContentManager.allLoadedContentPacks from a text file and runs
// SurvivorCatalog.Init, which runs only the registered hooks. It then prints the non-empty folders
// by Order. Next it opens a CharacterSelectController, waits until the object named "GB
// menuactual" exists, and prints each folder button's tooltip, top button first, along with the
// survivor bar. Each later argument clicks that folder's button, runs one frame and prints the
// highlighted buttons and the refilled bar.
var plugin = new GameObject("BepInEx_Manager").AddComponent<SurvivorFolders.SurvivorFolders>();

// One survivor a line: <pack identifier> <cachedName> <desiredSortPosition> [hidden] [expansion]
ContentManager.allLoadedContentPacks = File.ReadAllLines(args[0])
    .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    .Where(fields => fields.Length >= 3)
    .GroupBy(fields => fields[0])
    .Select(pack => new ContentPack
    {
        identifier = pack.Key,
        survivorDefs = pack.Select(fields => new SurvivorDef
        {
            cachedName = fields[1],
            displayNameToken = fields[1],
            desiredSortPosition = float.Parse(fields[2], CultureInfo.InvariantCulture),
            hidden = fields.Skip(3).Contains("hidden"),
            requiredExpansion = fields.Skip(3).Contains("expansion") ? new ExpansionDef() : null
        }).ToArray()
    }).ToArray();
SurvivorCatalog.Init();

Console.WriteLine("\nFolders:");
foreach (var (id, group) in plugin.SurvivorGroups.OrderBy(entry => entry.Value.Order).Where(entry => entry.Value.Survivors.Length > 0))
{
    Console.WriteLine($"  {id} ({group.Name}): {string.Join(", ", group.Survivors.Select(survivor => survivor.cachedName))}");
}

new GameObject("CharacterSelectUI").AddComponent<CharacterSelectController>();
// The folder bar is not there right after Awake, and each RunFrame steps the running coroutines.
// The loop stops once the bar is found or after ten frames; if it is still missing, the next
// statement throws.
for (var frame = 0; frame < 10 && GameObject.Find("GB menuactual") == null; frame++)
{
    MonoBehaviour.RunFrame();
}
var bar = GameObject.Find("GB menuactual")?.transform ?? throw new Exception("no folder bar after 10 frames");
// Child order is not screen order, so the buttons are sorted by anchoredPosition.y, highest first,
// which puts the top button first.
var buttons = Enumerable.Range(0, bar.childCount).Select(bar.GetChild).OrderByDescending(button => ((RectTransform)button).anchoredPosition.y).ToList();

Console.WriteLine("\nFolder bar:");
foreach (var button in buttons)
{
    var tooltip = button.Find("Button").GetComponent<TooltipProvider>();
    // The implicit conversion rounds each channel to a byte, e.g. 0.5 gives 128, printed as 80.
    Color32 color = tooltip.titleColor;
    Console.WriteLine($"  {button.gameObject.name}{(Highlighted(button) ? " (selected)" : "")}: {tooltip.overrideTitleText}, #{color.r:X2}{color.g:X2}{color.b:X2}, {tooltip.overrideBodyText.Replace("\n", " ")}");
}
PrintSurvivorBar();

foreach (var id in args.Skip(1))
{
    // Button objects are named "GB: " plus the folder id, so an id without a folder is only
    // reported and skipped.
    var button = buttons.FirstOrDefault(button => button.gameObject.name == "GB: " + id);
    if (button == null)
    {
        Console.WriteLine($"\nNo folder button for {id}");
        continue;
    }
    Console.WriteLine($"\nClick {button.gameObject.name}");
    button.Find("Button").GetComponent<HGButton>().onClick.Invoke();
    // The frame lets the deferred destroys and coroutine steps run before the highlight and the
    // bar are read.
    MonoBehaviour.RunFrame();
    Console.WriteLine($"  highlighted: {string.Join(", ", buttons.Where(Highlighted).Select(highlighted => highlighted.gameObject.name))}");
    PrintSurvivorBar();
}

static bool Highlighted(Transform button) => button.GetChild(1).gameObject.activeSelf;

static void PrintSurvivorBar()
{
    var survivorBar = GameObject.Find("SurvivorChoiceGrid").transform;
    Console.WriteLine("  survivor bar: " + string.Join(", ", Enumerable.Range(0, survivorBar.childCount).Select(i => survivorBar.GetChild(i).gameObject.name)));
}
