/*
 * Reaches the ScrollableLobbyUI character bar controller through reflection. The controller type
 * is looked up by name, and the plugin's bar Awake hook stores the live component in
 * selectControllerInstance. SetSurvivors then Runbuild swap that component's survivor list and
 * call its Build method. Harmony also targets Build through TargetMethod.
 */
using HarmonyLib;
using On.RoR2.UI;
using UnityEngine;
using RoR2.UI;
using System.Collections.Generic;
using System.Reflection;
using System;
using RoR2;

namespace SurvivorFolders
{
    [HarmonyPatch]
    public static class Scrollablelobbyui_patches
    {

        public static object selectControllerInstance;

        /// <summary>
        /// The prefix does nothing.
        /// </summary>
        [HarmonyPrefix]
        public static void Build_patch(object __instance){ // dont mind, this needs to be patched just for the method to be generated

        }

        public static MethodBase TargetMethod()
        {
            return AccessTools.Method(selectcontroller, "Build");
        }

        public static void Runbuild()
        {
            AccessTools.Method(selectcontroller, "Build").Invoke(selectControllerInstance, null);
        }

        public static void SetSurvivors(List<SurvivorDef> Survivorlist)
        {
            var field = AccessTools.Field(selectcontroller, "survivorDefList");

            // The controller's own list object is cleared and refilled in place, so it keeps its
            // reference and sees the new contents.
            var list = (List<SurvivorDef>)field.GetValue(selectControllerInstance);

            list.Clear();

            list.AddRange(Survivorlist);
        }

        /// <summary>
        /// Resolved once by type name when the class is first used, and TargetMethod, Runbuild and
        /// SetSurvivors all depend on it.
        /// </summary>
        public static System.Type selectcontroller = AccessTools.TypeByName("ScrollableLobbyUI.CharacterSelectBarControllerExtra");
    }

}
