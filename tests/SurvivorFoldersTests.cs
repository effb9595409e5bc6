/*
 * Tests the SurvivorFolders plug-in against the stubs. The static constructor loads the plug-in
 * once and keeps the console output of that load. Each test then builds a catalog with InitCatalog
 * and reads plugin.SurvivorGroups. Lobby tests go through InLobby, which waits for the folder bar,
 * passes its buttons top first, and destroys the lobby afterwards. Tests that add folders remove
 * them in finally, since every test shares the one plug-in.
 */
using HarmonyLib;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using RoR2.UI;
using ScrollableLobbyUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Plugin = SurvivorFolders.SurvivorFolders;

namespace SurvivorFolders.Tests;

// One class, so the tests run one at a time on the plug-in that the host loads once (its hooks are static).
public class SurvivorFoldersTests
{
    static readonly Plugin plugin;
    static readonly string loadLog;

    /// <summary>
    /// The console is redirected only while the component is added, and AddComponent calls Awake at
    /// once, so loadLog holds just what the plug-in logs on load.
    /// </summary>
    static SurvivorFoldersTests()
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Console.SetOut(console);
        loadLog = log.ToString();
    }

    /// <summary>
    /// The token is the name plus "_NAME", e.g. "Commando_NAME", which the tooltip checks look for.
    /// </summary>
    static SurvivorDef Survivor(string name, float sortPosition = 0) =>
        new SurvivorDef { cachedName = name, displayNameToken = name + "_NAME", desiredSortPosition = sortPosition };

    /// <summary>The game loads these packs and builds its survivor catalog.</summary>
    static void InitCatalog(params (string identifier, SurvivorDef survivor)[] survivors)
    {
        // Entries with the same identifier share one pack, e.g. two RoR2.BaseContent survivors
        // give one pack of two. Each call replaces all loaded packs before Init runs the hooks.
        ContentManager.allLoadedContentPacks = survivors.GroupBy(entry => entry.identifier)
            .Select(pack => new ContentPack { identifier = pack.Key, survivorDefs = pack.Select(entry => entry.survivor).ToArray() }).ToArray();
        SurvivorCatalog.Init();
    }

    /// <summary>
    /// Keys come in the dictionary's enumeration order, and the assertions compare them in that
    /// order.
    /// </summary>
    static string[] FoldersOf(SurvivorDef survivor) =>
        plugin.SurvivorGroups.Where(entry => entry.Value.Survivors.Contains(survivor)).Select(entry => entry.Key).ToArray();

    static RectTransform Rect(string name) => GameObject.Find(name).GetComponent<RectTransform>();

    static string[] SurvivorBar()
    {
        var bar = GameObject.Find("SurvivorChoiceGrid").transform;
        return Enumerable.Range(0, bar.childCount).Select(i => bar.GetChild(i).gameObject.name).ToArray();
    }

    static bool Highlighted(Transform button) => button.GetChild(1).gameObject.activeSelf;

    /// <summary>Opens the lobby, runs frames until the folder bar stands, hands over its buttons from the top, and closes the lobby.</summary>
    static void InLobby(Action<Transform[]> check)
    {
        var lobby = new GameObject("CharacterSelectUI");
        lobby.AddComponent<CharacterSelectController>();
        try
        {
            for (var frame = 0; frame < 10 && GameObject.Find("GB menuactual") == null; frame++)
            {
                MonoBehaviour.RunFrame();
            }
            // If the bar never appeared, Find gives null and this throws, which fails the test.
            var bar = GameObject.Find("GB menuactual").transform;
            check(Enumerable.Range(0, bar.childCount).Select(bar.GetChild)
                .OrderByDescending(button => ((RectTransform)button).anchoredPosition.y).ToArray());
        }
        finally
        {
            // Destroy is deferred, so the frame after it takes the lobby out of the scene; without
            // it, the next InLobby could find this lobby's bar first.
            UnityEngine.Object.Destroy(lobby);
            MonoBehaviour.RunFrame();
        }
    }

    [Fact]
    public void LoadingThePluginCreatesTheTenFoldersAndPatchesBuild()
    {
        string[] ids = { "all", "misc", "basegame", "dlc", "returns", "modded", "starstorm", "monmash", "kenko", "rob" };
        // Each line has the stub logger's form, with the level padded to seven characters as in
        // "Info   ". TrimEnd drops a trailing carriage return, and the lines must follow ids in
        // order.
        Assert.Equal(ids.Select(id => "[Info   :SurvivorFolders] Created group: " + id), loadLog.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd()));
        // Each Order matches the folder's place in ids, except misc, which has 99.
        Assert.Equal(new[] { 0, 99, 2, 3, 4, 5, 6, 7, 8, 9 }, ids.Select(id => plugin.SurvivorGroups[id].Order));
        Assert.Equal(new[] { "Risk of Rain 2", "Starstorm", "Tsuyoikenko" }, new[] { "basegame", "starstorm", "kenko" }.Select(id => plugin.SurvivorGroups[id].Name));
        Assert.Equal("assets/groupsmodicon/monstermash.png", plugin.SurvivorGroups["monmash"].Icon.name);
        Assert.Equal(new Color32(0xBD, 0x7D, 0xBC, 0xFF), plugin.SurvivorGroups["basegame"].Color);
        Assert.Equal(new[] { "Starstorm", "TeamMoonstorm", "SS2", "RMOR" }, plugin.SurvivorGroups["starstorm"].Packnames);

        var build = AccessTools.Method(typeof(CharacterSelectBarControllerExtra), "Build");
        // Harmony must list a prefix named Build_patch on the ScrollableLobbyUI Build method.
        Assert.Contains(Harmony.GetPatchInfo(build).Prefixes, prefix => prefix.PatchMethod.Name == "Build_patch");
    }

    [Fact]
    public void CreateSurvGroupAddsAFolderAtTheCountAndReplacesOnAReusedId()
    {
        // With the ten load-time folders, a new id gets Order 10, the count before adding. A
        // reused id replaces the entry, so the count grows only once, and the last argument sets
        // Order 42.
        var count = plugin.SurvivorGroups.Count;
        try
        {
            plugin.CreateSurvGroup("testfolder", "Test", null, new Color32(), new[] { "TestPack" });
            Assert.Equal(count, plugin.SurvivorGroups["testfolder"].Order);

            plugin.CreateSurvGroup("testfolder", "Test again", null, new Color32(), new[] { "OtherPack" }, 42);
            Assert.Equal(count + 1, plugin.SurvivorGroups.Count);
            Assert.Equal(("Test again", 42), (plugin.SurvivorGroups["testfolder"].Name, plugin.SurvivorGroups["testfolder"].Order));
        }
        finally
        {
            plugin.SurvivorGroups.Remove("testfolder");
        }
    }

    [Fact]
    public void CatalogInitSortsEveryPacksSurvivors()
    {
        var commando = Survivor("Commando");
        var railgunner = Survivor("Railgunner");
        InitCatalog(("RoR2.BaseContent", commando), ("RoR2.DLC1", railgunner));

        Assert.Equal(new[] { "all", "basegame" }, FoldersOf(commando));
        Assert.Equal(new[] { "all", "dlc" }, FoldersOf(railgunner));
    }

    [Fact]
    public void SortingRules()
    {
        var enforcer = Survivor("Enforcer");
        var twoFolders = Survivor("Nemmando");
        var unknown = Survivor("Wanderer");
        var hidden = Survivor("Heretic");
        hidden.hidden = true;
        var unowned = Survivor("Seeker");
        unowned.requiredExpansion = new ExpansionDef();
        // Pack identifiers decide the folders: the Starstorm2 pack goes to returns, RoR2.DLC.kenko
        // to both dlc and kenko, and an unknown pack to misc. A hidden survivor and one requiring
        // an expansion land in no folder.
        InitCatalog(("com.TeamMoonstorm.Starstorm2", enforcer), ("RoR2.DLC.kenko", twoFolders), ("com.Someone.Wanderer", unknown),
            ("RoR2.BaseContent", hidden), ("RoR2.DLC2", unowned));

        Assert.Equal(new[] { "all", "returns" }, FoldersOf(enforcer));
        Assert.Equal(new[] { "all", "dlc", "kenko" }, FoldersOf(twoFolders));
        Assert.Equal(new[] { "all", "misc" }, FoldersOf(unknown));
        Assert.Empty(FoldersOf(hidden));
        Assert.Empty(FoldersOf(unowned));
    }

    [Fact]
    public void TheLobbyShowsAButtonPerFolderAndSelectsBasegame()
    {
        // Huntress sorts at 1 and Commando at 0, so the bar must show Commando first.
        InitCatalog(("RoR2.BaseContent", Survivor("Huntress", 1)), ("RoR2.BaseContent", Survivor("Commando", 0)));
        var folders = plugin.SurvivorGroups.Where(entry => entry.Value.Survivors.Length > 0).OrderBy(entry => entry.Value.Order).ToArray();

        InLobby(buttons =>
        {
            Assert.Equal(folders.Select(entry => "GB: " + entry.Key), buttons.Select(button => button.gameObject.name));
            for (var i = 0; i < buttons.Length; i++)
            {
                var group = folders[i].Value;
                var icon = buttons[i].Find("Button");
                var tooltip = icon.GetComponent<TooltipProvider>();
                // Buttons sit 74 apart from y = -40 downward, e.g. the third at -188.
                Assert.Equal(new Vector2(-40, -40 - 74 * i), ((RectTransform)buttons[i]).anchoredPosition);
                Assert.Same(group.Icon, icon.Find("Icon").GetComponent<Image>().overrideSprite);
                Assert.Equal((group.Name, group.Color), (tooltip.overrideTitleText, (Color32)tooltip.titleColor));
                Assert.StartsWith("Contains:\n" + group.Survivors[0].displayNameToken + ", ", tooltip.overrideBodyText);
            }
            // The height is 74 per button plus 6, e.g. 228 for three buttons; the blur panel must
            // match.
            Assert.Equal(new Vector2(80, 74 * buttons.Length + 6), Rect("GB menuactual").sizeDelta);
            Assert.Equal(new Vector2(80, 74 * buttons.Length + 6), Rect("GB blur").sizeDelta);

            // The open lobby selects basegame: only its button is highlighted, and the bar holds
            // its survivors by desiredSortPosition.
            var basegame = plugin.SurvivorGroups["basegame"].Survivors.OrderBy(survivor => survivor.desiredSortPosition);
            Assert.Equal(basegame.Select(survivor => survivor.cachedName), SurvivorBar());
            Assert.Equal(new[] { "GB: basegame" }, buttons.Where(Highlighted).Select(button => button.gameObject.name));
        });
    }

    [Fact]
    public void ClickingAFolderRefillsTheSurvivorBar()
    {
        InitCatalog(("RoR2.DLC1", Survivor("VoidSurvivor", 12)), ("RoR2.DLC1", Survivor("Railgunner", 11)));

        InLobby(buttons =>
        {
            var extra = GameObject.Find("SurvivorChoiceGrid").GetComponent<CharacterSelectBarControllerExtra>();
            var field = AccessTools.Field(typeof(CharacterSelectBarControllerExtra), "survivorDefList");
            var list = field.GetValue(extra);
            var dlc = buttons.Single(button => button.gameObject.name == "GB: dlc");

            // Build's destroys are deferred, so the old icons would still sit beside the new ones
            // until a frame has run.
            dlc.Find("Button").GetComponent<HGButton>().onClick.Invoke();
            MonoBehaviour.RunFrame();

            var expected = plugin.SurvivorGroups["dlc"].Survivors.OrderBy(survivor => survivor.desiredSortPosition).ToArray();
            // The same list object must stay in the field, refilled in place rather than replaced,
            // with Railgunner (11) before VoidSurvivor (12).
            Assert.Same(list, field.GetValue(extra));
            Assert.Equal(expected, (List<SurvivorDef>)list);
            Assert.Equal(expected.Select(survivor => survivor.cachedName), SurvivorBar());
            Assert.Equal(new[] { dlc }, buttons.Where(Highlighted));
        });
    }

    [Fact]
    public void FolderBarRules()
    {
        // A folder whose pack never loads stays empty and gets no button; the big one gets twenty
        // survivors from BigTestPack.
        plugin.CreateSurvGroup("emptyfolder", "Empty", null, new Color32(), new[] { "NoSuchPack" });
        plugin.CreateSurvGroup("bigfolder", "Big", null, new Color32(), new[] { "BigTestPack" });
        try
        {
            var big = Enumerable.Range(0, 20).Select(i => Survivor("Big" + i, i)).ToArray();
            InitCatalog(big.Select(survivor => ("BigTestPack", survivor)).ToArray());

            InLobby(buttons =>
            {
                Assert.DoesNotContain(buttons, button => button.gameObject.name == "GB: emptyfolder");
                var tooltip = buttons.Single(button => button.gameObject.name == "GB: bigfolder").Find("Button").GetComponent<TooltipProvider>();
                var names = big.Select(survivor => survivor.displayNameToken).ToArray();
                // With twenty survivors, the body lists sixteen tokens, each followed by ", ". The
                // seventeenth comes next, directly followed by "and +3 other Survivors", where 3
                // is 20 minus 17.
                Assert.Equal("Contains:\n" + string.Concat(names.Take(16).Select(name => name + ", ")) + names[16] + "and +3 other Survivors", tooltip.overrideBodyText);
            });
        }
        finally
        {
            plugin.SurvivorGroups.Remove("emptyfolder");
            plugin.SurvivorGroups.Remove("bigfolder");
        }
    }
}
