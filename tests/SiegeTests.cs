/*
 * xUnit tests that run the plugin against a fresh CastleWorld for each test, checking the player
 * cache after connects, disconnects and a travel buff update, and the wall's health after hits
 * under each setting. The static constructor loads the plugin once so the config entries exist.
 * The instance constructor runs before every test and clears the static state that tests share
 * before it builds the castle.
 */
using System.Threading;
using CasualSiege;
using ProjectM;
using ProjectM.Gameplay.Systems;
using Unity.Entities;
using Xunit;
using static CasualSiege.Utils.Cache;

public class SiegeTests
{
    readonly CastleWorld castle;
    readonly EntityManager entityManager;

    static SiegeTests() => new Plugin().Load();

    public SiegeTests()
    {
        // Helper takes the first world named Server, so worlds left by earlier tests must be
        // removed first.
        World.All.Clear();
        PlayerCache.Clear();
        AlliesCache.Clear();
        // Both toggles are static, and some tests turn them off.
        Plugin.EnableMod.Value = Plugin.FactorAllies.Value = true;
        castle = new CastleWorld();
        entityManager = castle.World.EntityManager;
        new GameBootstrap().Start();
    }

    [Fact]
    public void StartCachesEveryUserOfflineWithItsCharacter()
    {
        Assert.False(PlayerCache[castle.Owner].IsConnected || PlayerCache[castle.Mate].IsConnected);
        Assert.Equal(entityManager.GetComponentData<User>(castle.Mate).LocalCharacter._Entity, PlayerCache[castle.Mate].CharEntity);
    }

    [Fact]
    public void PresenceHooksTrackWhoIsOnline()
    {
        var newcomer = entityManager.CreateEntity(new User());
        castle.SetOnline(newcomer, true);
        Assert.True(PlayerCache[newcomer].IsConnected);

        var character = entityManager.CreateEntity(new PlayerCharacter { UserEntity = newcomer });
        entityManager.SetComponentData(newcomer, new User { IsConnected = true, LocalCharacter = character });
        entityManager.CreateEntity(new TravelBuff(), new PrefabGUID(722466953), new EntityOwner { Owner = castle.Heart });
        entityManager.CreateEntity(new TravelBuff(), new PrefabGUID(722466953), new EntityOwner { Owner = character });
        new Destroy_TravelBuffSystem { World = castle.World }.OnUpdate();
        Assert.Equal(character, PlayerCache[newcomer].CharEntity);

        // The heart's index has no entry in the connection map, so SetConnected returns early and
        // the newcomer's cached state must stay online.
        castle.SetOnline(castle.Heart, false); // a connection with no mapping
        Assert.True(PlayerCache[newcomer].IsConnected);
        castle.SetOnline(newcomer, false);
        Assert.False(PlayerCache[newcomer].IsConnected);
    }

    [Fact]
    public void WallIsSparedWhileOwnerAndClanMatesAreOffline()
    {
        Assert.Equal(1000, castle.Hit(castle.Wall));
        castle.SetOnline(castle.Mate, true);
        Assert.Equal(900, castle.Hit(castle.Wall));
        castle.SetOnline(castle.Mate, false);
        castle.SetOnline(castle.Owner, true);
        Assert.Equal(800, castle.Hit(castle.Wall));
    }

    [Fact]
    public void SettingsHeartStateAndMissingConnectionDecideTheDamage()
    {
        Plugin.FactorAllies.Value = false;
        castle.SetOnline(castle.Mate, true);
        Assert.Equal(1000, castle.Hit(castle.Wall));
        // A target with no CastleHeartConnection takes the 100 damage even while the same settings
        // spare the wall.
        Assert.Equal(900, castle.Hit(entityManager.CreateEntity(new Health { Value = 1000 })));
        Plugin.EnableMod.Value = false;
        Assert.Equal(900, castle.Hit(castle.Wall));
        Plugin.EnableMod.Value = true;
        // A default Pylonstation has State Inactive, the enum's first value, so the wall takes
        // damage with the mod on.
        entityManager.SetComponentData(castle.Heart, new Pylonstation());
        Assert.Equal(800, castle.Hit(castle.Wall));
    }

    [Fact]
    public void NewClanMateCountsOnceAlliesAreOlderThanTheConfiguredAge()
    {
        castle.Hit(castle.Wall);
        castle.SetOnline(castle.AddUser(), true);
        Assert.Equal(1000, castle.Hit(castle.Wall));
        // The sleep must outlast the configured MaxAllyCacheAge for the third hit to see the
        // newcomer, while the second hit is expected to use the allies cached by the first.
        Thread.Sleep(1100);
        Assert.Equal(900, castle.Hit(castle.Wall));
    }
}
