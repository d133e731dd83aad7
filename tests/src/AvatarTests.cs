/*
 * Tests the avatar animation library in five parts: the manager's pool of animators for each
 * animation and body type, the .anim loader, the custom animator's timing rules, an avatar's
 * animation collection, and a player's action queue in a running practice round. Tests that load
 * content or step the game run their bodies through the shared fixture's Run, on the game's
 * thread. The loader and animator tests need no game and run directly. Clip gives each animator
 * its own three-keyframe clip, and Root reads the pose that Apply writes to bone 0.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DRARAVAN.Avatars;
using DRARAVAN.Avatars.Actions;
using DRARAVAN.Games.AvatarLazerWars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// The DRARAVAN.Avatars library's animation manager, animators, animation collection and actions.
    /// </summary>
    [Collection("Game")]
    public class AvatarTests
    {
        /// <summary>
        /// The three poses differ only in X, so comparing the root bone with them tells which
        /// keyframe the animator is showing.
        /// </summary>
        private static readonly Matrix A = Matrix.CreateTranslation(1, 0, 0);
        private static readonly Matrix B = Matrix.CreateTranslation(2, 0, 0);
        private static readonly Matrix C = Matrix.CreateTranslation(3, 0, 0);

        private GameFixture _fx;

        public AvatarTests(GameFixture fixture)
        {
            _fx = fixture;
        }

        private AvatarLazerWarsGame Game { get { return _fx.Game; } }

        /// <summary>
        /// A two-second clip of the root bone: A at 0 s, B at 1 s, C at 2 s.
        /// </summary>
        private static CustomAvatarAnimationData Clip()
        {
            return new CustomAvatarAnimationData("clip", TimeSpan.FromSeconds(2), new List<AvatarKeyFrame> {
                new AvatarKeyFrame(0, TimeSpan.Zero, A), new AvatarKeyFrame(0, TimeSpan.FromSeconds(1), B),
                new AvatarKeyFrame(0, TimeSpan.FromSeconds(2), C) });
        }

        private static Matrix Root(AvatarAnimator animator)
        {
            // A fresh array holds all-zero matrices, so a bone that Apply does not write keeps the
            // value new Matrix().
            Matrix[] bones = new Matrix[Avatar.DefaultParentBones.Count];
            animator.Apply(bones);
            return bones[0];
        }

        [Fact]
        public void ManagerLoadsFromContentAndPoolsAnimatorsPerBodyType()
        {
            _fx.Run(delegate
            {
                AvatarAnimationManager manager = AvatarAnimationManager.Load(Game.Content);
                AvatarAnimator male = manager.GetAnimation(AnimationID.Idle0, true);
                AvatarAnimator female = manager.GetAnimation(AnimationID.Idle0, false);
                Assert.True(male.IsMale);
                Assert.False(female.IsMale);
                manager.RecycleAnimation(male);
                manager.RecycleAnimation(female);
                // After recycling, the pool for each body type hands back the very instance it was
                // given.
                Assert.Same(male, manager.GetAnimation(AnimationID.Idle0, true));
                Assert.Same(female, manager.GetAnimation(AnimationID.Idle0, false));

                // Every AnimationID is checked: each one loads, reports its own ID, and returns
                // through its own pool.
                foreach (AnimationID id in Enum.GetValues(typeof(AnimationID)))
                {
                    AvatarAnimator animator = manager.GetAnimation(id, false);
                    Assert.Equal(id, animator.AnimationID);
                    manager.RecycleAnimation(animator);
                    Assert.Same(animator, manager.GetAnimation(id, false));
                }
                Assert.Equal(TimeSpan.FromSeconds(3), manager.GetAnimation(AnimationID.LoopDance02, true).Length);

                // Threads that take from and hand back to one pool at once never share an animator.
                ConcurrentDictionary<AvatarAnimator, bool> held = new ConcurrentDictionary<AvatarAnimator, bool>();
                // Exceptions on the worker threads are caught and counted. A failed assertion
                // there therefore fails the test at the final check, not on the thread.
                int faults = 0;
                Thread[] threads = Enumerable.Range(0, 4).Select(i => new Thread(delegate()
                {
                    for (int n = 0; n < 100000; n++)
                    {
                        try
                        {
                            AvatarAnimator animator = manager.GetAnimation(AnimationID.Walking, true);
                            // TryAdd returns false only while another thread holds the same
                            // animator, which means the pool gave out one instance twice.
                            Assert.True(held.TryAdd(animator, true));
                            // The animator is removed before it is recycled, so the next thread to
                            // get it can add it again.
                            held.TryRemove(animator, out _);
                            manager.RecycleAnimation(animator);
                        }
                        catch (Exception)
                        {
                            Interlocked.Increment(ref faults);
                        }
                    }
                })).ToArray();
                foreach (Thread thread in threads)
                {
                    thread.Start();
                }
                foreach (Thread thread in threads)
                {
                    thread.Join();
                }
                Assert.Equal(0, faults);
            });
        }

        [Fact]
        public void LoadAnimKeepsPosesOnlyWhereTheyChange()
        {
            int bones = Avatar.DefaultParentBones.Count;
            string file = Path.GetTempFileName();
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // The file lays out a name, a length in ticks and a frame count, then for each
                // frame a time in ticks, a bone count and 16 floats for each bone, row by row.
                writer.Write("Wave");
                writer.Write(TimeSpan.FromSeconds(1).Ticks);
                writer.Write(2);
                for (int frame = 0; frame < 2; frame++)
                {
                    writer.Write(frame * 100L);
                    writer.Write(bones);
                    for (int bone = 0; bone < bones; bone++)
                    {
                        // The two frames differ only at bone 5.
                        Matrix m = frame == 1 && bone == 5 ? B : A;
                        foreach (float value in new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
                        {
                            writer.Write(value);
                        }
                    }
                }
            }
            CustomAvatarAnimationData data = AvatarAnimationManager.LoadAnim(file);
            File.Delete(file);

            Assert.Equal("Wave", data.Name);
            Assert.Equal(TimeSpan.FromSeconds(1), data.Length);
            // Frame 0 yields one keyframe per bone and frame 1 adds only the changed bone 5, so
            // the count is the bone count plus one.
            Assert.Equal(bones + 1, data.Keyframes.Count);
            AvatarKeyFrame last = data.Keyframes.Last();
            Assert.Equal(new object[] { 5, TimeSpan.FromTicks(600), B }, new object[] { last.Bone, last.Time, last.Transform });
        }

        [Fact]
        public void AnimatorRules()
        {
            // With the fourth argument true, 3 s into the 2 s clip wraps to 1 s and the animator
            // never finishes.
            CustomAvatarAnimator looping = new CustomAvatarAnimator(AnimationID.Walking, Clip(), true, true, false);
            looping.Update(TimeSpan.FromSeconds(3));
            Assert.False(looping.Finished);
            Assert.Equal(TimeSpan.FromSeconds(1), looping.CurrentPosition);

            CustomAvatarAnimator paused = new CustomAvatarAnimator(AnimationID.Faint, Clip(), true, false, false);
            paused.Paused = true;
            // A paused animator ignores elapsed time, so it stays at zero and unfinished.
            paused.Update(TimeSpan.FromSeconds(3));
            Assert.Equal(TimeSpan.Zero, paused.CurrentPosition);
            Assert.False(paused.Finished);

            CustomAvatarAnimator holding = new CustomAvatarAnimator(AnimationID.Faint, Clip(), true, false, false);
            // With PausedAtEnd, running past the end pauses the animator instead of finishing it.
            // It keeps showing the last pose C after further updates, and only Reset makes it
            // report Finished.
            holding.PausedAtEnd = true;
            holding.Update(TimeSpan.FromSeconds(3));
            Assert.True(holding.Paused);
            Assert.False(holding.Finished);
            holding.Update(TimeSpan.FromSeconds(1));
            Assert.Equal(C, Root(holding));
            holding.Reset();
            Assert.True(holding.Finished);

            // With the fifth argument true, the clip plays backwards: it starts on C and reaches A
            // after the full 2 s.
            CustomAvatarAnimator reversed = new CustomAvatarAnimator(AnimationID.Getup, Clip(), true, false, true);
            Assert.Equal(C, Root(reversed));
            reversed.Update(TimeSpan.FromSeconds(2));
            Assert.Equal(A, Root(reversed));

            // The 1 s argument takes that much off the clip: Length becomes 2 − 1 = 1 s, position
            // zero shows B (the clip's 1 s pose), and 1 s of updates finishes it.
            CustomAvatarAnimator offset = new CustomAvatarAnimator(AnimationID.Fall, Clip(), true, false, TimeSpan.FromSeconds(1), false);
            Assert.Equal(TimeSpan.FromSeconds(1), offset.Length);
            offset.CurrentPosition = TimeSpan.Zero;
            Assert.Equal(B, Root(offset));
            offset.Update(TimeSpan.FromSeconds(1));
            Assert.True(offset.Finished);

            CustomAvatarAnimator upper = new CustomAvatarAnimator(AnimationID.HoldGun, Clip(), true, false, false);
            upper.SetInfluncedBones(AvatarBone.BackLower);
            // The sets are sorted before comparing because the test fixes only which bones are
            // influenced, not their order.
            Assert.Equal(Avatar.FindInfluencedBones(AvatarBone.BackLower).OrderBy(i => i), upper.InfluencedBones.OrderBy(i => i));
            Assert.Contains((int)AvatarBone.RightForearm, upper.InfluencedBones);
            Assert.DoesNotContain((int)AvatarBone.LeftCalf, upper.InfluencedBones);
            // The root is not part of the upper body, so Apply leaves its slot alone.
            Assert.Equal(new Matrix(), Root(upper));
        }

        [Fact]
        public void CollectionAllowsOneAnimationPerIdAndRecyclesWhatLeaves()
        {
            _fx.Run(delegate
            {
                AvatarAnimationManager manager = AvatarAnimationManager.Load(Game.Content);
                Avatar avatar = new Avatar(manager, false);
                AvatarAnimator walking = avatar.CurrentAnimations.Add(AnimationID.Walking);
                // The second Add of the same ID must throw exactly Exception, because
                // Assert.Throws rejects derived types.
                Assert.Throws<Exception>(() => avatar.CurrentAnimations.Add(AnimationID.Walking));
                Assert.True(avatar.CurrentAnimations.Remove(AnimationID.Walking));
                // Remove hands the animator back to the manager, so the next request returns the
                // same instance.
                Assert.Same(walking, manager.GetAnimation(AnimationID.Walking, true));

                AvatarAnimator running = avatar.CurrentAnimations.Add(AnimationID.Running);
                // Clear recycles as Remove does, as the next assertion shows for Running.
                avatar.CurrentAnimations.Clear();
                Assert.Same(running, manager.GetAnimation(AnimationID.Running, true));
            });
        }

        [Fact]
        public void ActionsRunInOrderAndAWaitedAnimationHoldsTheNext()
        {
            _fx.Run(delegate
            {
                _fx.ToPracticeRound();
                PlayerEntity player = Game._player;
                player.IsActive = false;
                // The player is made inactive and its queued actions are cleared, so only the two
                // actions below run.
                player.ResetActions();
                player.ActionQueue.Enqueue(new PlayAnimationAction(AnimationID.LoopGesticulate1, true, true));
                player.ActionQueue.Enqueue(new DRARAVAN.Games.AvatarLazerWars.Actions.TeleportAction());
                // A full second later the waited animation is still at the front, holding the
                // teleport behind it, and the player is still inactive.
                _fx.Wait(TimeSpan.FromSeconds(1));
                Assert.IsType<PlayAnimationAction>(player.ActionQueue.Peek());
                Assert.Equal(new[] { AnimationID.LoopGesticulate1 }, player.CurrentAnimations.Select(a => a.AnimationID));
                Assert.False(player.IsActive);
                // The test then allows up to 200 frames for the player to become active, and by
                // then both actions must have left the queue.
                _fx.Until(() => player.IsActive, 200);
                Assert.Empty(player.ActionQueue);

                // With both flags false, the animation does not hold the queue. One frame runs
                // both actions, and Clap stays among the current animations.
                player.ActionQueue.Enqueue(new PlayAnimationAction(AnimationID.Clap, false, false));
                player.ActionQueue.Enqueue(new SetExpressionAction(new AvatarExpression()));
                _fx.Frame();
                Assert.Empty(player.ActionQueue);
                Assert.True(player.CurrentAnimations.Contains(AnimationID.Clap));
            });
        }
    }
}
