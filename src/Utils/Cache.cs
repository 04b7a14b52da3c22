/*
 * Shared static dictionaries keyed by entity; Helper.UpdatePlayerCache writes one PlayerData per
 * user into PlayerCache, and Plugin.Initialize seeds it for every user present.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;

namespace CasualSiege.Utils
{
    public static class Cache
    {
        public static readonly Dictionary<Entity, Entity> PlyonOwnerCache = new();
        public static readonly Dictionary<Entity, PlayerData> PlayerCache = new();
        public static readonly Dictionary<Entity, PlayerGroup> AlliesCache = new();
    }

    // A struct, so that a player missing from the cache reads as offline.
    public struct PlayerData
    {
        /// <summary>
        /// Stays false whenever UpdatePlayerCache is called with forceOffline set.
        /// </summary>
        public bool IsConnected;
        public Entity CharEntity;
    }

    public class PlayerGroup
    {
        public int AllyCount;
        public Dictionary<Entity, Entity> Allies;
        public DateTime TimeStamp;
    }
}
