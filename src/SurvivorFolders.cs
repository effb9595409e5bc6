/*
 * Sorts the selectable survivors into folders and adds a column of folder buttons beside the
 * character select bar. When the survivor catalog initializes, the survivors of each loaded
 * content pack are matched by pack identifier against the groups that Awake registered, and every
 * survivor also goes into "all". Each time the select screen wakes, a coroutine waits for the
 * difficulty choice button. It then clones existing UI pieces into a bar and makes one button for
 * each non-empty group, in Order. Clicking a button replaces the ScrollableLobbyUI bar's survivor
 * list with that group's survivors, sorted by desired position, and rebuilds the bar.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using BepInEx;

using RoR2;

using RoR2.UI;

using System.Security;
using System.Security.Permissions;

using HG;

using RoR2.Networking;

using Console = System.Console;
using RoR2.ContentManagement;

using System.Reflection.Emit;

using System.Security.Cryptography;
using HarmonyLib;
using UnityEngine.Events;

using RoR2.ExpansionManagement;

using static SurvivorFolders.SurvivorFolders;

namespace SurvivorFolders
{
    [BepInDependency("com.KingEnderBrine.ScrollableLobbyUI", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]

    public class SurvivorFolders : BaseUnityPlugin
    {

        /// <summary>
        /// One folder. SortSurvivor appends to Survivors, Packnames holds substrings tested against
        /// a content pack identifier, and Order sets the button's place from the top.
        /// </summary>
        public class SurvivorGroup {
            public SurvivorDef[] Survivors;
            public string Name;
            public Sprite Icon;
            public int Order;

            public Color32 Color;

            public string[] Packnames;
        }

        /// <summary>
        /// Keyed by the short id given to CreateSurvGroup. SortSurvivor, SpecialCaseSort and
        /// SelectGroup refer to groups by these keys, so an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, SurvivorGroup> SurvivorGroups = new Dictionary<string, SurvivorGroup>();
        
        internal static SurvivorFolders Instance { get; private set; }

        public const string PluginGUID = "Ralvedex.SurvivorFolders";
        public const string PluginAuthor = "Ralvedex";
        public const string PluginName = "SurvivorFolders";
        public const string PluginVersion = "1.0.0";

        internal static AssetBundle assetbundle;

        private Transform SafeArea;

        private GameObject buttonbar; // buttonbar panel
        private GameObject buttonbar_blur; // buttonbar blur
        private GameObject borderimage; // fold thingies
        private GameObject blurpanel; // blurpanel
        private GameObject basebutton; // button

        /// <summary>
        /// Recreated on each GroupPanel run. Its count sets the next button's vertical offset and
        /// the final bar height.
        /// </summary>
        private List<GameObject> groupbuttons; // insatnce of buttons

        /// <summary>
        /// Given to every group button as requiredTopLayer, so a button only reacts while the
        /// left-hand panel's layer is on top.
        /// </summary>
        private UILayerKey layerkey;

        // grab sprites from bundle
        private Sprite GetImage(string name)
        {
            // Takes a name without extension; Unity's LoadAsset returns null when no sprite
            // matches the path.
            return assetbundle.LoadAsset<Sprite>("assets/groupsmodicon/" + name + ".png");
        }

        // load bundle
        private void LoadBundle(){
            // Expects a bundle file named groupsmodicon in the same folder as the plugin assembly.
            // It reads Instance.Info, so Instance must already be set.
            assetbundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Instance.Info.Location), "groupsmodicon"));
        }

        /// <summary>
        /// Turns an HTML colour string such as "#FFCCEC" into Color32 with Unity's parser, which
        /// stores each channel as a byte.
        /// </summary>
        private Color32 HexColor(string hex){

            Color color;

            ColorUtility.TryParseHtmlString(hex, out color);

            return color;
        }

        public void Awake()
        {

            // Set first because LoadBundle reads Instance.Info.
            Instance = this;

            Log.Init(Logger);

            LoadBundle();

            // Harmony
            var harmony = new HarmonyLib.Harmony("com.KingEnderBrine.ScrollableLobbyUI");
            // PatchAll applies every [HarmonyPatch] class in this assembly, which includes the
            // empty prefix on the ScrollableLobbyUI Build method.
            harmony.PatchAll();

            // Add hooks
            On.RoR2.SurvivorCatalog.Init += SurvivorCatalogInit;
            // Both Awake hooks run each time those UI objects are created. The bar hook records
            // the reflected controller, and the screen hook starts GroupPanel.
            On.RoR2.CharacterSelectBarController.Awake += SelectBarAwake;
            On.RoR2.UI.CharacterSelectController.Awake += SelectAwake;


            // Passing -1 gives "all" the default Order, the group count at that moment, which is 0
            // because it is created first. "misc" takes 99 so it sorts after every other group.
            CreateSurvGroup("all", "All", GetImage("allicon"), HexColor("#FFCCEC"), new string[]{"cement? das conc creet baybee"}, -1);

            CreateSurvGroup("misc", "Misc", GetImage("misc"), HexColor("#C3E0F7"), new string[]{"ily sm pat"}, 99);

            // Groups without an explicit order get the count at creation. basegame gets 2 because
            // all and misc already exist, dlc gets 3, and so on up to rob at 9.
            CreateSurvGroup("basegame", "Risk of Rain 2", GetImage("basegameicon"), HexColor("#BD7DBC"), new string[]{"RoR2.BaseContent"});
            CreateSurvGroup("dlc", "Expansions", GetImage("alldlcsicon"), HexColor("#C6FFF3"), new string[]{"RoR2.DLC"});

            // Packnames are case-sensitive substrings of the pack identifier. A survivor whose
            // pack matches several groups is added to each of them.
            CreateSurvGroup("returns", "Risk of Rain", GetImage("returns"), HexColor("#6E8ECD"), new string[]{"HANDOverclocked", "ChefMod", "SniperClassic", "Robomando", "DiggerUnearthed", "Pilot"});
            CreateSurvGroup("modded", "Vanillia-Esque", GetImage("modded"), HexColor("#60ECFF"), new string[]{"Cloudburst", "Morris", "Sandswept", "Arsonist"});

            CreateSurvGroup("starstorm", "Starstorm", GetImage("starstorm"), HexColor("#FF4C51"), new string[]{"Starstorm", "TeamMoonstorm", "SS2", "RMOR"});
            CreateSurvGroup("monmash", "Monster Mash", GetImage("monstermash"), HexColor("#BA2E32"), new string[]{"MonsterMash"});
            CreateSurvGroup("kenko", "Tsuyoikenko", GetImage("kenko"), HexColor("#9D4E5E"), new string[]{"kenko"});
            CreateSurvGroup("rob", "Rob", GetImage("rob"), HexColor("#CD344E"), new string[]{".rob."});


        }
        
        public void CreateSurvGroup(string nameid, string name, Sprite Icon, Color32 Color, string[] Packnames, int order = -1)
        {

            // Passing -1 explicitly is the same as leaving the order out.
            if (order == -1) {
                order = SurvivorGroups.Count;
            }

            Log.Info("Created group: " + nameid);

            // Creating the same id again replaces the group and drops any survivors already sorted
            // into it.
            SurvivorGroups[nameid] = new SurvivorGroup(){
                Survivors = new SurvivorDef[] {},
                Name = name,
                Icon = Icon,
                Color = Color,
                Packnames = Packnames,
                Order = order
            };

        }

        // this sh!t ugly
        string SpecialCaseSort(SurvivorDef survivorDef, string Context) {

            // Matches on the survivor's cachedName and returns a group key that overrides pack
            // matching completely. The Context argument is not read.
            switch (survivorDef.cachedName)
            {
                case "NemesisEnforcer":
                    return "starstorm";
                case "Enforcer":
                    return "returns";
                case "Robomando":
                    return "returns";
                case "RocketSurvivor":
                    return "modded";
                case "RobPaladin":
                    return "modded";
                case "Rifter":
                    return "modded";
                case "BOG_PATHFINDER_BODY_NAME":
                    return "modded";

            }
            return null;
        }

        void SortSurvivor(SurvivorDef survivorDef, string Context) {

            // Survivors whose required entitlement the local user lacks are skipped here, so only
            // the ones the player may pick are sorted into folders.
            if (!survivorDef.CheckLocalUserHasRequiredEntitlement())
            {
                return;
            }
            
            if (survivorDef.hidden)
            {
                return;
            }

            // Every survivor that passes the checks above goes into "all" first.
            var result = new List<string>{"all"};

            bool sorted = false;

            var specialsort = SpecialCaseSort(survivorDef, Context);

            if (specialsort != null)
            {
                result.Add(specialsort);
                sorted = true;
            } else {
                // Each group is tested, and break stops after the first matching name, so a
                // survivor is added once per group at most. For example, an identifier containing
                // "RoR2.DLC" gives {"all", "dlc"}.
                foreach(KeyValuePair<string, SurvivorGroup> entry in SurvivorGroups) // go through all groups
                {
                    foreach (var name in entry.Value.Packnames) // go through all its matching names
                    {   
                        if (Context.Contains(name))
                        {
                            result.Add(entry.Key);
                            sorted = true;
                            break;
                        }
                    }
                }
            }

            // A survivor with no special case and no pack match falls into "misc", next to "all".
            if (!sorted) {
                result.Add("misc");
            }

            foreach (var group in result)
            {
                // The group's array is rebuilt on every add. Order inside a group follows the
                // order in which packs and their survivors are visited.
                SurvivorGroups[group].Survivors = SurvivorGroups[group].Survivors.Append(survivorDef).ToArray();
            }
            
        }

        void SelectBarAwake(On.RoR2.CharacterSelectBarController.orig_Awake orig, CharacterSelectBarController self)
        {
            orig.Invoke(self);
            // Runs after the original Awake. GetComponent with the reflected type returns the
            // ScrollableLobbyUI component used by every later reflection call.
            Scrollablelobbyui_patches.selectControllerInstance = self.GetComponent(Scrollablelobbyui_patches.selectcontroller);
        }

        void SelectAwake(On.RoR2.UI.CharacterSelectController.orig_Awake orig, CharacterSelectController self)
        {
            orig.Invoke(self);
            // Started on the select controller, so the coroutine ends if that object is destroyed.
            self.StartCoroutine(GroupPanel(self));
        }

        /// <summary>
        /// Clones the left panel's border image into "main", which covers the left 35% of SafeArea
        /// from 15% height upward. Main is turned 355° about Y and placed first, so it draws behind
        /// its siblings. The blur and the blue bar are children anchored to main's right edge, 80
        /// wide and shifted 50 to the right. Needs SafeArea set and both Find paths present.
        /// </summary>
        private void SetupGroupMenu()
        {

            int Xoffset = 50;

            borderimage = GameObject.Find("LeftHandPanel (Layer: Main)/BorderImage");
            blurpanel = GameObject.Find("LeftHandPanel (Layer: Main)/BlurPanel");

            // main bar

            GameObject main = Instantiate(borderimage, SafeArea);
            main.name = "GB offset";
            main.transform.SetAsFirstSibling();

            RectTransform rect = main.GetComponent<RectTransform>(); // offset the panel
            rect.anchorMin = new Vector2(0, 0.15f);
            rect.anchorMax = new Vector2(0.35f, 1);
            rect.eulerAngles = new Vector3(0, 355, 0);
            rect.offsetMax = new Vector2(0, 0);
            rect.offsetMin = new Vector2(0, 0);
            rect.pivot = new Vector2(0, 0.5f);

            // blur panel, outset
            buttonbar_blur = Instantiate(blurpanel, SafeArea);
            buttonbar_blur.name = "GB blur";

            // worldPositionStays false keeps the clone's local layout values under its new parent.
            buttonbar_blur.transform.SetParent(main.transform, false);

            rect = buttonbar_blur.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1, 0f);
            rect.anchorMax = new Vector2(1, 1);
            rect.sizeDelta = new Vector2(80,0);
            rect.anchoredPosition = new Vector2(Xoffset, 0);

            // blue bar, outset
            buttonbar = Instantiate(borderimage, SafeArea);
            buttonbar.name = "GB menuactual";

            buttonbar.transform.SetParent(main.transform, false);

            rect = buttonbar.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1, 0);
            rect.anchorMax = new Vector2(1, 1);
            rect.sizeDelta = new Vector2(80, 0);
            rect.anchoredPosition = new Vector2(Xoffset, 0);

        }

        /// <summary>
        /// Clones the Easy difficulty choice into the bar. Removing its event locator and rule
        /// choice controller stops it acting as a rule choice. It then gets the group's icon, a
        /// tooltip listing its survivors and a click handler that selects the group.
        /// </summary>
        private void CreateGroupButton(int buttOffset, KeyValuePair<string, SurvivorGroup> survgroup)
        {

            GameObject button = Instantiate(basebutton, buttonbar.transform);
                Destroy(button.GetComponent<MPEventSystemLocator>());
                Destroy(button.GetComponent<RuleChoiceController>());

                button.transform.SetAsFirstSibling();
                button.name = "GB: " + survgroup.Key;

                RectTransform rect = button.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(1, 1);
                rect.anchorMax = new Vector2(1, 1);
                // buttOffset is 74 times the button's index, so button 2 sits at y = -40 - 148 =
                // -188 from the bar's top-right corner.
                rect.anchoredPosition = new Vector2(-40, (-40-buttOffset));
                rect.sizeDelta = new Vector2(70, 70);

                Transform buttonIcon = button.transform.Find("Button");

                // Unity's Destroy waits until the end of the frame, so indices 2 to 6 still point
                // to the original children across these five calls.
                Destroy(button.transform.GetChild(2).gameObject);
                Destroy(button.transform.GetChild(3).gameObject);
                Destroy(button.transform.GetChild(4).gameObject);
                Destroy(button.transform.GetChild(5).gameObject);
                Destroy(button.transform.GetChild(6).gameObject);

                Image icon = buttonIcon.transform.Find("Icon").GetComponent<Image>();
                TooltipProvider tooltip = buttonIcon.GetComponent<TooltipProvider>();

                groupbuttons.Add(button);

                icon.overrideSprite = survgroup.Value.Icon;

                tooltip.titleColor = survgroup.Value.Color;
                tooltip.bodyToken = "";
                tooltip.overrideTitleText = survgroup.Value.Name;

                string contents = "Contains:\n";

                // go through every survivor in list and add to tooltip

                var maxreps = 16;
                // Names are joined with ", ". When the 17th name is added, reps passes maxreps,
                // the count of the rest is appended and the loop stops. With 20 survivors this
                // gives 17 names then "and +3 other Survivors".
                var reps = 0;

                foreach (var Survivor in survgroup.Value.Survivors)
                {

                    reps++;
                    contents += Language.GetString(Survivor.displayNameToken);

                    if (reps > maxreps)
                    {
                        contents += "and +" + (survgroup.Value.Survivors.Length - reps) + " other Survivors";
                        break;
                    } else {
                        contents += ", ";
                    }

                }

                tooltip.overrideBodyText = contents;

                // Setup button clck
                HGButton hgbutton = buttonIcon.GetComponent<HGButton>();
                hgbutton.onClick.RemoveAllListeners();
                // The delegate captures this group's key and button, so each click selects its own
                // group.
                hgbutton.onClick.AddListener(delegate { SelectGroup(survgroup.Key, button); });

                hgbutton.requiredTopLayer = layerkey;
        }

        /// <summary>
        /// Waits for the difficulty choice button, then gathers the UI references, builds the bar,
        /// adds one button per non-empty group and selects basegame. Last, it sizes both bars to
        /// fit the buttons.
        /// </summary>
        private IEnumerator GroupPanel(RoR2.UI.CharacterSelectController self)
        {

            // Checks every 0.02 s, because the difficulty choice is cloned as the button template
            // and does not exist yet when the screen wakes.
            while (GameObject.Find("Choice (Difficulty.Easy)") == null) {
                yield return new WaitForSeconds(0.02f);
            }

            groupbuttons = new List<GameObject>();

            SafeArea = self.transform.Find("SafeArea");
            basebutton = GameObject.Find("Choice (Difficulty.Easy)");
            layerkey = GameObject.Find("SafeArea/LeftHandPanel (Layer: Main)").GetComponent<RoR2.UI.UILayerKey>().GetUILayerKey();

            SetupGroupMenu();

            // LINQ OrderBy is stable, so groups with equal Order keep their dictionary enumeration
            // order.
            foreach (KeyValuePair<string, SurvivorGroup> survgroup in SurvivorGroups.OrderBy((KeyValuePair<string, SurvivorGroup> entry) => entry.Value.Order))
            {
                // Empty groups are skipped, and because offsets come from groupbuttons.Count the
                // remaining buttons stack with no gaps.
                if (survgroup.Value.Survivors.Length < 1)
                {
                    continue;
                }
                
                CreateGroupButton(74*groupbuttons.Count, survgroup);
            }

            // When basegame has no button, Find returns null and only the survivor list changes,
            // with no highlight.
            SelectGroup("basegame", GameObject.Find("GB: basegame"));

            // resize bars

            RectTransform rect = buttonbar.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.anchorMin = new Vector2(1, 1);
            // Each button takes 74 plus 6 extra, so 5 buttons make the bar 376 tall. The top pivot
            // lets it grow downward from the top-right anchor.
            rect.sizeDelta = new Vector2(80, (74*groupbuttons.Count+6));

            rect = buttonbar_blur.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.anchorMin = new Vector2(1, 1);
            rect.sizeDelta = new Vector2(80, (74*groupbuttons.Count+6));

        }

        /// <summary>
        /// Runs before the original catalog Init and reads survivor defs directly from every loaded
        /// content pack. Each pack's identifier is the Context matched against Packnames.
        /// </summary>
        void SurvivorCatalogInit(On.RoR2.SurvivorCatalog.orig_Init orig){

            foreach (var pack in ContentManager.allLoadedContentPacks)
            {                    
                // Get survivor
                foreach (var survivor in pack.survivorDefs)
                {
                    SortSurvivor(survivor, pack.identifier);
                }
                
            }

            orig.Invoke();

        }

        List<SurvivorDef> GetSurvivorListFromGroup(string group){
            // ToList makes a new list, so the sorting in SurvList leaves the group's array
            // unchanged.
            return SurvivorGroups[group].Survivors.ToList();
        }

        void SelectGroup(string group, GameObject? button = null)
        {
            SurvList(group);

            if (button != null)
            {
                foreach (GameObject groupbutton in groupbuttons)
                {
                    // Child 1 is turned off on every group button and then on for the clicked one
                    // only, so just one button shows that state at a time.
                    groupbutton.transform.GetChild(1).gameObject.SetActive(false);
                }

                button.transform.GetChild(1).gameObject.SetActive(true);
            }
            

        }

        void SurvList(string group)
        {
            // Sorted ascending by desiredSortPosition. The list must be set before Runbuild, which
            // calls Build on the same controller.
            var survs = GetSurvivorListFromGroup(group).OrderBy((SurvivorDef surv) => surv.desiredSortPosition).ToList();
            Scrollablelobbyui_patches.SetSurvivors(survs);
            Scrollablelobbyui_patches.Runbuild();
        }

    }

}
