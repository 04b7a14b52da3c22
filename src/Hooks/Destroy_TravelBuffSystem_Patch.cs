/*
 * Refreshes the player cache for owners of entities that the travel-buff destroy system handles.
 * After each update, the postfix copies the system's query into a temporary array and keeps
 * entities whose PrefabGUID equals the stored one. It then follows EntityOwner to the owning
 * character and passes that character's user entity to Helper.UpdatePlayerCache with false.
 */
using System;
using HarmonyLib;
using ProjectM;
using CasualSiege.Utils;
using ProjectM.Gameplay.Systems;
using Unity.Entities;
using static CasualSiege.Utils.Cache;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(Destroy_TravelBuffSystem), nameof(Destroy_TravelBuffSystem.OnUpdate))]
    public class Destroy_TravelBuffSystem_Patch
    {
        /// <summary>
        /// This is the only prefab whose entities lead to a cache refresh; all others in the query
        /// are ignored.
        /// </summary>
        static PrefabGUID birthCoffin = new PrefabGUID(722466953);

        static void Postfix(Destroy_TravelBuffSystem __instance)
        {
            var query = __instance.__OnUpdate_LambdaJob0_entityQuery;
            var entities = query.ToEntityArray(Unity.Collections.Allocator.Temp);

            foreach (var entity in entities)
            {
                var PrefabGuid = __instance.EntityManager.GetComponentData<PrefabGUID>(entity);
                if (PrefabGuid.Equals(birthCoffin))
                {
                    var owner = __instance.EntityManager.GetComponentData<EntityOwner>(entity).Owner;
                    // Owners without PlayerCharacter have no user entity to pass on, so they are
                    // skipped.
                    if (!__instance.EntityManager.HasComponent<PlayerCharacter>(owner))
                    {
                        continue;
                    }

                    var userEntity = __instance.EntityManager.GetComponentData<PlayerCharacter>(owner).UserEntity._Entity;

                    Helper.UpdatePlayerCache(userEntity, false);
                }
            }
        }
    }
}
