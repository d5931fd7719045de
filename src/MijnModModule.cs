/*
 * Replaces the boss-ending cutscene outside the built-in maps (those whose SID starts with
 * "Celeste/") and tidies entities when a room loads. Load attaches two hooks and Unload detaches
 * the same two. When CS06_BossEnd begins in another map, the cutscene is removed. If a player and
 * an entity whose type name contains both "Badeline" and "Crying" exist, a CustomEindeGebeurtenis
 * plays a line of dialogue, removes that entity with a warp effect and sets the session flag
 * "CustomBossEndingDone". The load hook reads that flag to remove the entity again after later
 * loads, and removes FinalBoss entities once "BossFightDefeated" is set.
 */
using Celeste;
using Monocle;
using MonoMod.Cil;
using System.Collections;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.MijnCustomEinde
{
    public class MijnModModule : EverestModule
    {
        public override void Load()
        {
            On.Celeste.CS06_BossEnd.OnBegin += VeranderHetEinde;
            On.Celeste.Level.LoadLevel += WisObjectenNaDoneVlag;
        }

        public override void Unload()
        {
            On.Celeste.CS06_BossEnd.OnBegin -= VeranderHetEinde;
            On.Celeste.Level.LoadLevel -= WisObjectenNaDoneVlag;
        }

        private void WisObjectenNaDoneVlag(On.Celeste.Level.orig_LoadLevel orig, Level level, Player.IntroTypes introType, bool isFromLoader)
        {
            // The original loader runs first, so the room is set up before the flags decide what
            // to remove.
            orig(level, introType, isFromLoader);
            
            if (level.Session != null)
            {
                if (level.Session.Area.GetSID().StartsWith("Celeste/")) return;

                if (level.Session.GetFlag("CustomBossEndingDone"))
                {
                    foreach (Entity e in level.Entities)
                    {
                        // Matching is by substring of the type name, so any type whose name holds
                        // both words is removed.
                        if (e.GetType().Name.Contains("Badeline") && e.GetType().Name.Contains("Crying"))
                        {
                            e.RemoveSelf();
                        }
                    }
                }
                if (level.Session.GetFlag("BossFightDefeated"))
                {
                    foreach (FinalBoss boss in level.Tracker.GetEntities<FinalBoss>())
                    {
                        boss.RemoveSelf();
                    }
                }
            }
        }

        private void VeranderHetEinde(On.Celeste.CS06_BossEnd.orig_OnBegin orig, CS06_BossEnd self, Level level)
        {
            if (level.Session != null && level.Session.Area.GetSID().StartsWith("Celeste/"))
            {
                orig(self, level);
                return;
            }
            // The vanilla cutscene is dropped before the flag check, so a second trigger in the
            // same session shows no ending at all.
            self.RemoveSelf();
            Player player = level.Tracker.GetEntity<Player>();

            if (level.Session.GetFlag("CustomBossEndingDone")) 
                return;

            Entity badelineNPC = null;
            foreach (Entity e in level.Entities)
            {
                if (e.GetType().Name.Contains("Badeline") && e.GetType().Name.Contains("Crying"))
                {
                    badelineNPC = e;
                    // Only the first matching entity is used.
                    break;
                }
            }

            if (player != null && badelineNPC != null)
            {
                level.Add(new CustomEindeGebeurtenis(player, badelineNPC));
            }
        }
    }

    public class CustomEindeGebeurtenis : CutsceneEntity
    {
        private Player player;
        private Entity badelineNPC;
        private Vector2 startPositie;

        public CustomEindeGebeurtenis(Player player, Entity badeline) : base()
        {
            this.player = player;
            this.badelineNPC = badeline;
            // The position is kept because the effects play there after the entity is gone.
            this.startPositie = badeline.Position; 
        }

        public override void OnBegin(Level level)
        {
            base.Add(new Coroutine(EindeScript(level)));
        }

        private IEnumerator EindeScript(Level level)
        {
            // The player stays in this state until OnEnd sets it back to 0.
            player.StateMachine.State = 11; 
            player.DummyAutoAnimate = false;
            player.Sprite.Play("idle");
            player.Speed = Vector2.Zero;

            yield return Textbox.Say("Reflection_Center_Badeline_Denial");

            if (badelineNPC != null)
            {
                badelineNPC.RemoveSelf();
            }

            level.Displacement.AddBurst(startPositie, 0.6f, 8f, 64f, 0.5f);

            Audio.Play("event:/char/badeline/boss_warp", startPositie);

            level.DirectionalShake(Vector2.UnitY, 0.4f);

            yield return 0.2f;

            base.EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            // The flag lives in the session and is read by both hooks to skip or clean up the
            // ending.
            level.Session.SetFlag("CustomBossEndingDone");
            // The removal is repeated here for the case where the scene ends before the script
            // reaches its own removal.
            if (badelineNPC != null) badelineNPC.RemoveSelf();
            if (player != null)
            {
                player.StateMachine.State = 0;
                player.DummyAutoAnimate = true;
            }
        }
    }
}
