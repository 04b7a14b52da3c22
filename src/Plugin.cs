using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using CasualSiege.Utils;
using HarmonyLib;
using ProjectM;
using Unity.Collections;

namespace CasualSiege
{
    [BepInPlugin(BuildConfig.PackageID, BuildConfig.Name, BuildConfig.Version)]
    public class Plugin : BasePlugin
    {
        public static ConfigEntry<bool> EnableMod;
        public static ConfigEntry<bool> FactorAllies;
        public static ConfigEntry<int> MaxAllyCacheAge;

        /// <summary>
        /// Binds the settings, applies every hook in this assembly and logs the load.
        /// </summary>
        public override void Load()
        {
            EnableMod = Config.Bind("General", "EnableMod", true, "Spare castles while their defenders are offline.");
            FactorAllies = Config.Bind("General", "FactorAllies", true, "An online ally of the owner lets damage through.");
            MaxAllyCacheAge = Config.Bind("General", "MaxAllyCacheAge", 30, "Seconds to keep an owner's allies.");

            new Harmony(BuildConfig.PackageID).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{BuildConfig.Name} {BuildConfig.Version} is loaded.");
        }

        /// <summary>
        /// Caches every user of the server world, so that owners offline since the start are known.
        /// </summary>
        public static void Initialize()
        {
            foreach (var userEntity in Helper.EntityManager.CreateEntityQuery(typeof(User)).ToEntityArray(Allocator.Temp))
            {
                Helper.UpdatePlayerCache(userEntity, false);
            }
        }
    }
}
