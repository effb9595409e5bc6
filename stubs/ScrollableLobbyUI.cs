// Stand-in for the ScrollableLobbyUI mod's component on the lobby's survivor bar: Build lays out
// one icon per survivor of survivorDefList.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ScrollableLobbyUI
{
    public class CharacterSelectBarControllerExtra : MonoBehaviour
    {
        private readonly List<SurvivorDef> survivorDefList = new List<SurvivorDef>();

        /// <summary>One child per survivor, named after its cachedName, in list order, in place of the last build's.</summary>
        private void Build()
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            foreach (var survivorDef in survivorDefList)
            {
                new GameObject(survivorDef.cachedName).transform.SetParent(transform, false);
            }
        }
    }
}
