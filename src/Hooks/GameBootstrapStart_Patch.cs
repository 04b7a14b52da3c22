/*
 * Runs Plugin.Initialize after GameBootstrap.Start; ServerGameSetting_Patch calls it too.
 */
using HarmonyLib;
using ProjectM;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(GameBootstrap), nameof(GameBootstrap.Start))]
    public static class GameBootstrapStart_Patch
    {
        public static void Postfix()
        {
            Plugin.Initialize();
        }
    }
}
