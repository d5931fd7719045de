// Stand-in for the game, its engine (Monocle) and its mod loader: only what the mod calls, written from
// those calls. What the game would show or play is printed instead.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste;
using static System.Console;

namespace MonoMod.Cil { class ILContext { } }

namespace Celeste.Mod { public abstract class EverestModule { public abstract void Load(); public abstract void Unload(); } }

namespace Monocle
{
    public class Entity
    {
        public Vector2 Position;
        internal Level Scene;
        List<Coroutine> coroutines = new();
        public void Add(Coroutine c) => coroutines.Add(c);
        public void RemoveSelf() => Scene?.Remove(this);
        internal void Update() { foreach (var c in coroutines) c.Update(); }
    }

    public class Coroutine
    {
        Stack<IEnumerator> stack = new();
        float wait;
        public Coroutine(IEnumerator e) => stack.Push(e);
        // One frame of 1/60 s: a yielded float waits that long, a yielded IEnumerator runs first.
        internal void Update()
        {
            if ((wait -= 1 / 60f) > 0.001f) return;
            while (stack.Count > 0)
            {
                var e = stack.Peek();
                if (!e.MoveNext()) stack.Pop();
                else if (e.Current is IEnumerator inner) stack.Push(inner);
                else { wait = e.Current is float f ? f : 0; return; }
            }
        }
    }

    public class Tracker
    {
        internal Level level;
        public T GetEntity<T>() where T : Entity => level.Entities.OfType<T>().FirstOrDefault();
        public List<T> GetEntities<T>() where T : Entity => level.Entities.OfType<T>().ToList();
    }

    public class StateMachine { public int State; }
    /// <summary>
    /// Play does nothing in this stub; Monocle's Sprite.Play starts the named animation.
    /// </summary>
    public class Sprite { public void Play(string id) { } }
}

namespace Celeste
{
    using Monocle;

    public class AreaKey { public string SID; public string GetSID() => SID; }

    public class Session
    {
        public AreaKey Area = new();
        HashSet<string> flags = new();
        public bool GetFlag(string flag) => flags.Contains(flag);
        public void SetFlag(string flag) => flags.Add(flag);
    }

    public class DisplacementRenderer
    {
        public void AddBurst(Vector2 at, float duration, float radiusFrom, float radiusTo, float alpha) => WriteLine($"Burst at {at}");
    }

    public class Level
    {
        List<Entity> entities = new();
        public Session Session = new();
        public Tracker Tracker;
        public DisplacementRenderer Displacement = new();
        public Level(string sid) { Session.Area.SID = sid; Tracker = new() { level = this }; }
        // A copy, so that entities can remove themselves while it is walked.
        public IEnumerable<Entity> Entities => entities.ToArray();
        /// <summary>
        /// Here the entity joins the list at once and a cutscene begins inside Add. In Monocle,
        /// Scene.Add only queues the entity, and it joins the scene the next time the entity lists
        /// update.
        /// </summary>
        public void Add(Entity e) { e.Scene = this; entities.Add(e); (e as CutsceneEntity)?.OnBegin(this); }
        internal void Remove(Entity e) => entities.Remove(e);
        public void Update() { foreach (var e in Entities) e.Update(); }
        public void DirectionalShake(Vector2 dir, float time = 0.3f) => WriteLine($"Shake along {dir}");
        // Places nothing itself: whoever loads the room adds its entities first.
        public void LoadLevel(Player.IntroTypes intro, bool isFromLoader = false) =>
            (On.Celeste.Level.LoadLevel ?? ((orig, l, i, f) => orig(l, i, f)))((l, i, f) => { }, this, intro, isFromLoader);
    }

    public class Player : Entity
    {
        public enum IntroTypes { None }
        public StateMachine StateMachine = new();
        public bool DummyAutoAnimate = true;
        public Sprite Sprite = new();
        public Vector2 Speed;
    }

    public class FinalBoss : Entity { }
    public class BadelineCrying : Entity { }

    public abstract class CutsceneEntity : Entity
    {
        public abstract void OnBegin(Level level);
        public abstract void OnEnd(Level level);
        public void EndCutscene(Level level) { OnEnd(level); RemoveSelf(); }
    }

    public class CS06_BossEnd : CutsceneEntity
    {
        public override void OnBegin(Level level) => (On.Celeste.CS06_BossEnd.OnBegin ?? ((orig, s, l) => orig(s, l)))(
            (s, l) => { WriteLine("The game's own ending plays"); s.EndCutscene(l); }, this, level);
        public override void OnEnd(Level level) { }
    }

    /// <summary>
    /// Prints and finishes at once. In the game, Say shows the dialog and waits until the player
    /// closes the textbox.
    /// </summary>
    public static class Textbox { public static IEnumerator Say(string dialog) { WriteLine($"Textbox: {dialog}"); yield break; } }
    public static class Audio { public static void Play(string path, Vector2 at) => WriteLine($"Sound {path} at {at}"); }
}

namespace On.Celeste
{
    using L = global::Celeste.Level;
    using E = global::Celeste.CS06_BossEnd;
    using I = global::Celeste.Player.IntroTypes;

    public static class Level
    {
        public delegate void orig_LoadLevel(L self, I intro, bool isFromLoader);
        public delegate void hook_LoadLevel(orig_LoadLevel orig, L self, I intro, bool isFromLoader);
        public static hook_LoadLevel LoadLevel;
    }

    public static class CS06_BossEnd
    {
        public delegate void orig_OnBegin(E self, L level);
        public delegate void hook_OnBegin(orig_OnBegin orig, E self, L level);
        public static hook_OnBegin OnBegin;
    }
}
