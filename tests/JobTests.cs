/*
 * Runs the mod inside the game classes from stubs with xUnit and checks what is left afterwards.
 * Each test builds its level through Run, which loads the module, adds the player and the
 * boss-ending cutscene, updates 60 times, may load the room again with chosen flags, and unloads
 * the module. The asserts then read the session flags and count the entities that remain.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.MijnCustomEinde;
using Xunit;

public class JobTests
{
    const string Custom = "MyMap/1-Boss", Done = "CustomBossEndingDone", Defeated = "BossFightDefeated";

    // As example/ does it; a given `room` loads the room again with those flags set.
    static Level Run(string sid, bool unload = false, string flag = null, bool badeline = true, string[] room = null)
    {
        var mod = new MijnModModule();
        mod.Load();
        // Unloading before the level exists runs the custom map as if the mod were not there;
        // otherwise Unload comes only at the end, after any room reload.
        if (unload) mod.Unload();
        var level = new Level(sid);
        level.Add(new Player());
        if (badeline) level.Add(new BadelineCrying());
        level.LoadLevel(Player.IntroTypes.None);
        // The flag is set before the cutscene is added, so it is already there when OnBegin runs
        // inside Add.
        if (flag != null) level.Session.SetFlag(flag);
        level.Add(new CS06_BossEnd());
        // At 1/60 s per coroutine frame, 60 updates give one second of cutscene time.
        for (int i = 0; i < 60; i++) level.Update();
        if (room != null)
        {
            foreach (var f in room) level.Session.SetFlag(f);
            level.Add(new BadelineCrying());
            level.Add(new FinalBoss());
            level.LoadLevel(Player.IntroTypes.None);
        }
        if (!unload) mod.Unload();
        return level;
    }

    static bool Has<T>(Level level) => level.Entities.OfType<T>().Any();

    [Fact]
    public void CustomEndingPlays()
    {
        var level = Run(Custom);
        var player = level.Tracker.GetEntity<Player>();
        Assert.True(level.Session.GetFlag(Done));
        Assert.False(Has<BadelineCrying>(level));
        Assert.True(player.StateMachine.State == 0 && player.DummyAutoAnimate);
        Assert.False(Has<CS06_BossEnd>(level));
    }

    [Theory]
    [InlineData(Done, true)]
    [InlineData(null, false)]
    public void NothingPlaysWhenDoneOrAlone(string flag, bool badeline)
    {
        var level = Run(Custom, flag: flag, badeline: badeline);
        Assert.Equal(flag != null, level.Session.GetFlag(Done));
        Assert.Equal(badeline, Has<BadelineCrying>(level));
        Assert.False(Has<CS06_BossEnd>(level));
    }

    // The game's own map, and a custom map after Unload.
    [Theory]
    [InlineData("Celeste/6-Reflection", false)]
    [InlineData(Custom, true)]
    public void GameEndingPlaysAndRoomsKeepAll(string sid, bool unload)
    {
        var level = Run(sid, unload, room: new[] { Done, Defeated });
        Assert.False(Has<CS06_BossEnd>(level));
        // Two, because Run adds one Badeline before the cutscene and one more for the room reload,
        // and here neither is removed.
        Assert.True(level.Entities.OfType<BadelineCrying>().Count() == 2 && Has<FinalBoss>(level));
    }

    [Theory]
    [InlineData]
    [InlineData(Done)]
    [InlineData(Defeated)]
    public void RoomLoadRemovesAfterFlags(params string[] room)
    {
        var level = Run(Custom, badeline: false, room: room);
        // With badeline false, the only Badeline is the one the room reload adds. For room {Done}
        // it is removed, while FinalBoss stays because Defeated is not set.
        Assert.Equal(!room.Contains(Done), Has<BadelineCrying>(level));
        Assert.Equal(!room.Contains(Defeated), Has<FinalBoss>(level));
    }
}
