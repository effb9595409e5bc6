// Stand-in for the game's generated hook assembly: an event per hooked method. The stand-in method
// runs its hooks around its own body, the last one added outermost.
using System;

namespace On
{
    static class Hooks
    {
        internal static T Wrap<T>(Delegate hooks, T body, Func<Delegate, T, T> wrap)
        {
            foreach (var hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                body = wrap(hook, body);
            }
            return body;
        }
    }
}

namespace On.RoR2
{
    public static class SurvivorCatalog
    {
        public delegate void orig_Init();

        public delegate void hook_Init(orig_Init orig);

        public static event hook_Init Init;

        internal static void Run(orig_Init body) => Hooks.Wrap(Init, body, (hook, orig) => () => ((hook_Init)hook)(orig))();
    }

    public static class CharacterSelectBarController
    {
        public delegate void orig_Awake(global::RoR2.CharacterSelectBarController self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.CharacterSelectBarController self);

        public static event hook_Awake Awake;

        internal static void Run(global::RoR2.CharacterSelectBarController self, orig_Awake body) =>
            Hooks.Wrap(Awake, body, (hook, orig) => s => ((hook_Awake)hook)(orig, s))(self);
    }
}

namespace On.RoR2.UI
{
    public static class CharacterSelectController
    {
        public delegate void orig_Awake(global::RoR2.UI.CharacterSelectController self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.CharacterSelectController self);

        public static event hook_Awake Awake;

        internal static void Run(global::RoR2.UI.CharacterSelectController self, orig_Awake body) =>
            Hooks.Wrap(Awake, body, (hook, orig) => s => ((hook_Awake)hook)(orig, s))(self);
    }
}
