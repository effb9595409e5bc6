// Stand-in for the game (RoR2): survivors, content packs, the survivor catalog and the
// character-select lobby, laid out only as far as the plug-in looks it up.
using RoR2.ExpansionManagement;
using RoR2.UI;
using ScrollableLobbyUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2
{
    public class SurvivorDef
    {
        public string cachedName;
        public string displayNameToken;
        public bool hidden;
        public float desiredSortPosition;
        public ExpansionDef requiredExpansion;

        /// <summary>A billing stand-in: no local user owns any expansion here.</summary>
        public bool CheckLocalUserHasRequiredEntitlement()
        {
            return requiredExpansion == null;
        }
    }

    public static class SurvivorCatalog
    {
        /// <summary>Builds the catalog from the loaded content packs; here only its hooks do work.</summary>
        public static void Init() => On.RoR2.SurvivorCatalog.Run(() => { });
    }

    public static class Language
    {
        /// <summary>Answers the token, as the game does for a token that it has no string for.</summary>
        public static string GetString(string token)
        {
            return token;
        }
    }

    public class CharacterSelectBarController : MonoBehaviour
    {
        void Awake() => On.RoR2.CharacterSelectBarController.Run(this, self => { });
    }
}

namespace RoR2.ContentManagement
{
    public class ContentPack
    {
        public string identifier;
        public SurvivorDef[] survivorDefs;
    }

    public static class ContentManager
    {
        /// <summary>Set by the host once the game has loaded its content packs.</summary>
        public static ContentPack[] allLoadedContentPacks = new ContentPack[0];
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef { }
}

namespace RoR2.UI
{
    public class MPEventSystemLocator : MonoBehaviour { }

    public class RuleChoiceController : MonoBehaviour { }

    public class UILayerKey : MonoBehaviour
    {
        public UILayerKey GetUILayerKey()
        {
            return this;
        }
    }

    public class HGButton : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public UILayerKey requiredTopLayer;
    }

    public class TooltipProvider : MonoBehaviour
    {
        public Color titleColor;
        public string bodyToken, overrideTitleText, overrideBodyText;
    }

    /// <summary>The character-select screen.</summary>
    public class CharacterSelectController : MonoBehaviour
    {
        void Awake()
        {
            On.RoR2.UI.CharacterSelectController.Run(this, self =>
            {
                var safeArea = Child(self.transform, "SafeArea");
                var leftHandPanel = Child(safeArea.transform, "LeftHandPanel (Layer: Main)");
                leftHandPanel.AddComponent<UILayerKey>();
                Child(leftHandPanel.transform, "BorderImage");
                Child(leftHandPanel.transform, "BlurPanel");
                var survivorBar = Child(safeArea.transform, "SurvivorChoiceGrid");
                survivorBar.AddComponent<CharacterSelectBarControllerExtra>();
                survivorBar.AddComponent<CharacterSelectBarController>();
            });
            // The rule book's difficulty choice comes later than Awake in the game.
            var choice = Child(transform.Find("SafeArea"), "Choice (Difficulty.Easy)");
            choice.AddComponent<MPEventSystemLocator>();
            choice.AddComponent<RuleChoiceController>();
            var button = Child(choice.transform, "Button");
            button.AddComponent<HGButton>();
            button.AddComponent<TooltipProvider>();
            Child(button.transform, "Icon").AddComponent<Image>();
            foreach (var name in new[] { "Highlight", "Part 2", "Part 3", "Part 4", "Part 5", "Part 6" })
            {
                Child(choice.transform, name);
            }
        }

        static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }
    }
}

// Namespaces that the plug-in imports and uses nothing from.
namespace HG
{
    internal class Placeholder { }
}

namespace RoR2.Networking
{
    internal class Placeholder { }
}
