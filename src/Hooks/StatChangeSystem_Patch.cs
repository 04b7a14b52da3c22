/*
 * Cancels health changes to castle-linked entities while the castle's owner is not connected. The
 * Harmony prefix edits the StatChangeEvent before ApplyHealthChangeToEntity runs. It acts only
 * when the mod is enabled, the target has a CastleHeartConnection and that heart's Pylonstation is
 * Active. The owner comes from PlyonOwnerCache or the heart's UserOwner, and its IsConnected flag
 * from PlayerCache. With FactorAllies on, any connected ally lets the change through.
 */
using HarmonyLib;
using ProjectM;
using System;
using Unity.Entities;
using static CasualSiege.Utils.Cache;
using CasualSiege.Utils;
using ProjectM.CastleBuilding;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(StatChangeSystem))]
    [HarmonyPatch("ApplyHealthChangeToEntity")]
    public class StatChangeSystem_Patch
    {
        static void Prefix(StatChangeSystem __instance, ref StatChangeEvent statChange)
        {
            if (!Plugin.EnableMod.Value)
            {
                return;
            }

            var entityManager = __instance.EntityManager;

            // Entities not linked to a castle heart take damage normally.
            if (!entityManager.HasComponent<CastleHeartConnection>(statChange.Entity))
            {
                return;
            }

            var castleHeartConnection = entityManager.GetComponentData<CastleHeartConnection>(statChange.Entity);
            var castleHeartEntity = castleHeartConnection.CastleHeartEntity._Entity;

            if (!entityManager.HasComponent<Pylonstation>(castleHeartEntity))
            {
                return;
            }

            var pylonStation = entityManager.GetComponentData<Pylonstation>(castleHeartEntity);

            // A heart whose Pylonstation is not Active gives no protection.
            if (pylonStation.State != PylonstationState.Active)
            {
                return;
            }

            Entity owner;

            // A cached owner takes precedence; otherwise UserOwner is read directly, and the
            // result is not stored in the cache.
            if (!PlyonOwnerCache.TryGetValue(castleHeartEntity, out owner))
            {
                owner = entityManager.GetComponentData<UserOwner>(castleHeartEntity).Owner._Entity;
            }

            PlayerData playerData;

            // The return value is ignored, so an owner missing from PlayerCache leaves playerData
            // at its default.
            PlayerCache.TryGetValue(owner, out playerData);

            if (!playerData.IsConnected)
            {
                if (Plugin.FactorAllies.Value)
                {
                    var allyInfo = GetAllies(playerData.CharEntity);

                    if (allyInfo.AllyCount > 0)
                    {

                        // One connected ally is enough to return early and leave the change
                        // intact.
                        foreach (var ally in allyInfo.Allies)
                        {
                            PlayerData allyData;
                            PlayerCache.TryGetValue(ally.Key, out allyData);

                            if (allyData.IsConnected)
                            {
                                return;
                            }
                        }

                    }
                }

                // Because statChange is passed by ref, the original method then applies zero
                // health change.
                statChange.Change = 0;
                return;
            }
        }


        /// <summary>
        /// Returns the character's ally group, reusing the AlliesCache entry while it is at most
        /// MaxAllyCacheAge seconds old. With a limit of 30, an entry 25 seconds old is reused,
        /// while one 31 seconds old is rebuilt through Helper.GetAllies. The rebuilt entry replaces
        /// the old one in AlliesCache.
        /// </summary>
        static PlayerGroup GetAllies(Entity characterEntity)
        {
            PlayerGroup playerGroup;

            if (AlliesCache.TryGetValue(characterEntity, out playerGroup))
            {
                var sinceUpdate = DateTime.Now - playerGroup.TimeStamp;  

                if (sinceUpdate.TotalSeconds <= Plugin.MaxAllyCacheAge.Value)
                {
                    return playerGroup;
                }
            }
            
            int allyCount = Helper.GetAllies(characterEntity, out var allies);
            
            playerGroup = new PlayerGroup
            {
                AllyCount = allyCount,
                Allies = allies,
                TimeStamp = DateTime.Now
            };

            AlliesCache[characterEntity] = playerGroup;

            return playerGroup;
        }

        
    }
}
