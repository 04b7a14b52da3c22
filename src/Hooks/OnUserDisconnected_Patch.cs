/*
 * Before the game handles a disconnect, resolves the connection's user entity and passes it to
 * Helper.UpdatePlayerCache with true.
 */
using HarmonyLib;
using ProjectM;
using static CasualSiege.Utils.Cache;
using CasualSiege.Utils;
using Unity.Entities;

namespace CasualSiege.Hooks
{
    [HarmonyPatch(typeof(ServerBootstrapSystem), nameof(ServerBootstrapSystem.OnUserDisconnected))]
    public static class OnUserDisconnected_Patch
    {
        /// <summary>
        /// As a prefix, this reads the connection lookups before the original disconnect method
        /// runs.
        /// </summary>
        static void Prefix(ServerBootstrapSystem __instance, Stunlock.Network.NetConnectionId netConnectionId,Stunlock.Network.ConnectionStatusChangeReason connectionStatusReason,
            string extraData)
        {
            try
            {
                int userIndex = __instance._NetEndPointToApprovedUserIndex[netConnectionId];
                var serverClient = __instance._ApprovedUsersLookup[userIndex];
                Entity userEntity = serverClient.UserEntity;

                Helper.UpdatePlayerCache(userEntity, true);   
            }
            catch
            {

            }

        }
    }
}
