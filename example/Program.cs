// The start: the host's part, as the game server and its plugin loader would do it.
using System;
using CasualSiege;
using ProjectM;
using ProjectM.CastleBuilding;
using Stunlock.Network;
using Unity.Entities;

var castle = new CastleWorld();
new Plugin().Load();
new GameBootstrap().Start();
Console.WriteLine($"Owner and clan mate offline, hit: wall at {castle.Hit(castle.Wall)}");

foreach (var (user, online, what) in new[] { (castle.Mate, true, "Clan mate online"), (castle.Mate, false, "Clan mate gone"),
    (castle.Owner, true, "Owner online"), (castle.Owner, false, "Owner gone") })
{
    castle.SetOnline(user, online);
    Console.WriteLine($"{what}, hit: wall at {castle.Hit(castle.Wall)}");
}

/// <summary>
/// A server world with one castle: an active heart owned by a user, a wall, and the owner's clan mate.
/// </summary>
public class CastleWorld
{
    public readonly World World = new("Server");
    public readonly Entity Owner, Mate, Heart, Wall;
    readonly ServerBootstrapSystem server;

    /// <summary>
    /// Builds the castle with both users offline.
    /// </summary>
    public CastleWorld()
    {
        server = new ServerBootstrapSystem { World = World };
        Owner = AddUser();
        Mate = AddUser();
        Heart = World.EntityManager.CreateEntity(new Pylonstation { State = PylonstationState.Active }, new UserOwner { Owner = Owner });
        Wall = World.EntityManager.CreateEntity(new CastleHeartConnection { CastleHeartEntity = Heart }, new Health { Value = 1000 });
    }

    /// <summary>
    /// Adds an offline user whose character is in the owner's clan.
    /// </summary>
    public Entity AddUser() => World.EntityManager.CreateEntity(new User { LocalCharacter = World.EntityManager.CreateEntity(new Team { Value = 1 }) });

    /// <summary>
    /// Approves and connects the user, or disconnects it, through the server.
    /// </summary>
    public void SetOnline(Entity user, bool online)
    {
        var id = new NetConnectionId { Value = user.Index };

        if (online)
        {
            server._NetEndPointToApprovedUserIndex[id] = server._ApprovedUsersLookup.Count;
            server._ApprovedUsersLookup.Add(new ServerClient { UserEntity = user });
            server.OnUserConnected(id);
        }
        else
        {
            server.OnUserDisconnected(id, ConnectionStatusChangeReason.ClosedByClient, "");
        }
    }

    /// <summary>
    /// Deals 100 damage to the target through the game and returns its health.
    /// </summary>
    public float Hit(Entity target)
    {
        new StatChangeSystem { World = World }.ApplyHealthChangeToEntity(new StatChangeEvent { Entity = target, Change = -100 });
        return World.EntityManager.GetComponentData<Health>(target).Value;
    }
}
