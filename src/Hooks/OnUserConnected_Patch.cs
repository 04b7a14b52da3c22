/*
 * After a user connects, maps the connection id to its approved-user entry and passes that user
 * entity to Helper.UpdatePlayerCache with false.
 */
using HarmonyLib;
using ProjectM;
using CasualSiege.Utils;
using static CasualSiege.Utils.Cache;
using Unity.Entities;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(ServerBootstrapSystem), nameof(ServerBootstrapSystem.OnUserConnected))]
    public static class OnUserConnected_Patch 
    {
        public static void Postfix(ServerBootstrapSystem __instance, Stunlock.Network.NetConnectionId netConnectionId)
        {
            try
            {
                var userIndex = __instance._NetEndPointToApprovedUserIndex[netConnectionId];
                var serverClient = __instance._ApprovedUsersLookup[userIndex];
                var userEntity = serverClient.UserEntity;

                // The disconnect hook makes the same call with true.
                Helper.UpdatePlayerCache(userEntity, false);
            }
            catch
            {

            }
        }
    }
}
