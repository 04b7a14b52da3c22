using System.Collections.Generic;
using System.Linq;
using ProjectM;
using Unity.Collections;
using Unity.Entities;
using static CasualSiege.Utils.Cache;

namespace CasualSiege.Utils
{
    public static class Helper
    {
        /// <summary>
        /// The entity manager of the server's world.
        /// </summary>
        public static EntityManager EntityManager => World.All.First(world => world.Name == "Server").EntityManager;

        /// <summary>
        /// Caches whether the user is online, never while forceOffline is set, and its character.
        /// </summary>
        public static void UpdatePlayerCache(Entity userEntity, bool forceOffline)
        {
            var user = EntityManager.GetComponentData<User>(userEntity);

            PlayerCache[userEntity] = new PlayerData
            {
                IsConnected = user.IsConnected && !forceOffline,
                CharEntity = user.LocalCharacter._Entity
            };
        }

        /// <summary>
        /// Counts the other users whose character shares this character's team, filling allies with
        /// each one's user and character.
        /// </summary>
        public static int GetAllies(Entity characterEntity, out Dictionary<Entity, Entity> allies)
        {
            var entityManager = EntityManager;
            int? team = entityManager.HasComponent<Team>(characterEntity) ? entityManager.GetComponentData<Team>(characterEntity).Value : null;

            allies = entityManager.CreateEntityQuery(typeof(User)).ToEntityArray(Allocator.Temp)
                .Select(user => (User: user, Character: entityManager.GetComponentData<User>(user).LocalCharacter._Entity))
                .Where(ally => !ally.Character.Equals(characterEntity) && entityManager.HasComponent<Team>(ally.Character)
                    && entityManager.GetComponentData<Team>(ally.Character).Value == team)
                .ToDictionary(ally => ally.User, ally => ally.Character);

            return allies.Count;
        }
    }
}
