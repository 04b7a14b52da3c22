// Stand-in for the game server (Unity.Entities, Unity.Collections, Stunlock.Network, ProjectM), not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectM;
using Stunlock.Network;
using Unity.Collections;
using Unity.Entities;

namespace Unity.Collections { public enum Allocator { Temp } }

namespace Unity.Entities
{
    public struct Entity { public int Index; }

    public class World
    {
        public static readonly List<World> All = new();
        public readonly string Name;
        public readonly EntityManager EntityManager = new();
        public World(string name) { Name = name; All.Add(this); }
    }

    public class EntityManager
    {
        readonly Dictionary<Entity, Dictionary<Type, object>> entities = new();

        public Entity CreateEntity(params object[] components)
        {
            var entity = new Entity { Index = entities.Count + 1 };
            entities[entity] = components.ToDictionary(c => c.GetType());
            return entity;
        }

        public bool HasComponent<T>(Entity entity) => entities.TryGetValue(entity, out var c) && c.ContainsKey(typeof(T));
        public T GetComponentData<T>(Entity entity) => (T)entities[entity][typeof(T)];
        /// <summary>
        /// Setting a component the entity lacks adds it in this stub, unlike Unity, which throws.
        /// </summary>
        public void SetComponentData<T>(Entity entity, T component) => entities[entity][typeof(T)] = component;
        public EntityQuery CreateEntityQuery(Type type) => new(entities.Where(p => p.Value.ContainsKey(type)).Select(p => p.Key));
    }

    /// <summary>
    /// The allocator is ignored and a managed array is returned, unlike Unity, whose NativeArray
    /// from ToEntityArray must be disposed.
    /// </summary>
    public class EntityQuery(IEnumerable<Entity> entities) { public Entity[] ToEntityArray(Allocator allocator) => entities.ToArray(); }

    public abstract class SystemBase { public World World; public EntityManager EntityManager => World.EntityManager; }
}

namespace Stunlock.Network { public struct NetConnectionId { public int Value; } public enum ConnectionStatusChangeReason { ClosedByClient } }

namespace ProjectM.CastleBuilding { public struct CastleHeartConnection { public NetworkedEntity CastleHeartEntity; } }

namespace ProjectM.Gameplay.Systems
{
    public class Destroy_TravelBuffSystem : SystemBase
    {
        public EntityQuery __OnUpdate_LambdaJob0_entityQuery => EntityManager.CreateEntityQuery(typeof(TravelBuff));
        public void OnUpdate() { }
    }
}

namespace ProjectM
{
    public record struct NetworkedEntity(Entity _Entity) { public static implicit operator NetworkedEntity(Entity entity) => new(entity); }

    public struct User { public bool IsConnected; public NetworkedEntity LocalCharacter; }
    public struct PlayerCharacter { public NetworkedEntity UserEntity; }
    public struct UserOwner { public NetworkedEntity Owner; }
    public struct EntityOwner { public Entity Owner; }
    public struct Team { public int Value; }
    public struct Health { public float Value; }
    public struct TravelBuff { }
    public record struct PrefabGUID(int GuidHash);
    public enum PylonstationState { Inactive, Active }
    public struct Pylonstation { public PylonstationState State; }
    public struct StatChangeEvent { public Entity Entity; public float Change; }
    public class ServerClient { public Entity UserEntity; }
    public class GameBootstrap { public void Start() { } }
    public static class SettingsManager { public static void VerifyServerGameSettings() { } }

    public class StatChangeSystem : SystemBase
    {
        public void ApplyHealthChangeToEntity(StatChangeEvent statChange) =>
            EntityManager.SetComponentData(statChange.Entity, new Health { Value = EntityManager.GetComponentData<Health>(statChange.Entity).Value + statChange.Change });
    }

    public class ServerBootstrapSystem : SystemBase
    {
        public readonly Dictionary<NetConnectionId, int> _NetEndPointToApprovedUserIndex = new();
        public readonly List<ServerClient> _ApprovedUsersLookup = new();

        public void OnUserConnected(NetConnectionId netConnectionId) => SetConnected(netConnectionId, true);

        public void OnUserDisconnected(NetConnectionId netConnectionId, ConnectionStatusChangeReason connectionStatusReason, string extraData)
        {
            SetConnected(netConnectionId, false);
            _NetEndPointToApprovedUserIndex.Remove(netConnectionId);
        }

        void SetConnected(NetConnectionId netConnectionId, bool connected)
        {
            if (!_NetEndPointToApprovedUserIndex.TryGetValue(netConnectionId, out var index)) return;
            var userEntity = _ApprovedUsersLookup[index].UserEntity;
            EntityManager.SetComponentData(userEntity, EntityManager.GetComponentData<User>(userEntity) with { IsConnected = connected });
        }
    }
}
