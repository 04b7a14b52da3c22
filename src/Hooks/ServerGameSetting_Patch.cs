/*
 * Calls Plugin.Initialize after VerifyServerGameSettings, but only on the first call in the
 * process.
 */
using HarmonyLib;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(ProjectM.SettingsManager))]
    [HarmonyPatch("VerifyServerGameSettings")]
    public class ServerGameSetting_Patch
    {
        /// <summary>
        /// This stays true for the rest of the process, so later verifications skip initialization.
        /// </summary>
        static bool isInitialized = false;
        public static void Postfix()
        {
            if (!isInitialized)
            {
                Plugin.Initialize();
                isInitialized = true;
            }
        }
    }
}
