/*
 * Tests the 2D particle system's lifetime, movement and freeing, its threaded update and how that
 * update stops once the game exits, and a colour it refuses. Also covers the 3D fountain's content
 * loading and the fall and bounce of an orb read through reflection, the camera's easing and its
 * field-of-view limits, the angle helpers, and model centring.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XNACommon.Tests
{
    public class ParticleAndCameraTests
    {
        /// <summary>
        /// A plain white 2 × 2 texture, so any tint shows unchanged.
        /// </summary>
        private static Texture2D Dot()
        {
            Texture2D lTexture = new Texture2D(TestGame.Shared.GraphicsDevice, 2, 2);
            lTexture.SetData(Enumerable.Repeat(Color.White, 4).ToArray());
            return lTexture;
        }

        private static void AddBurst(PG2DParticleSystem lSystem, Texture2D lTexture)
        {
            // Three particles are added; all survive 0.1 s of updates and are all freed by 0.4 s.
            lSystem.AddParticle(new Vector2(100, 100), new Vector2(10, 0), lTexture, true, true, 1, 0.3f, Vector4.One);
            lSystem.AddExpandingParticle(new Vector3(100, 100, 0), new Vector3(0, 10, 0), lTexture, false, false, 1, 0.3f, Vector4.One, 0.1f, 2, 1);
            lSystem.AddDirectionalExpandingParticle(new Vector3(100, 100, 0), new Vector3(5, 5, 0), lTexture, false, false, 1, 0.3f, Vector4.One, 0.1f, 2, 1);
            lSystem.addRandomExpandingForceToAllParticles(10, 20, Vector2.Zero);
        }

        [Fact]
        public void TwoDimensionalParticlesLiveThenAreFreed()
        {
            PG2DParticleSystem lSystem = new PG2DParticleSystem();
            lSystem.Init(16f / 9, null, new SpriteBatch(TestGame.Shared.GraphicsDevice), 16);
            AddBurst(lSystem, Dot());
            Assert.Equal(3, lSystem.getNumUsedParticles());
            lSystem.Update(0.1f, Vector2.Zero);
            Assert.Equal(3, lSystem.getNumUsedParticles());
            Assert.NotEqual(new Vector3(100, 100, 0), lSystem.maParticle[0].mPos);
            for (int i = 0; i < 3; i++)
                lSystem.Update(0.1f, Vector2.Zero);
            Assert.Equal(0, lSystem.getNumUsedParticles());

            // A plain Exception is expected for this call, whose colour vector has a component of
            // 255.
            Assert.Throws<Exception>(() => lSystem.AddDirectionalExpandingParticle(Vector3.Zero, Vector3.One, Dot(), false, false, 1, 1, new Vector4(255, 0, 0, 1), 0.5f, 1, 1));
        }

        [Fact]
        public void ThreadedParticlesUpdateOnTheirThreadUntilTheGameExits()
        {
            // A separate game, so raising Exiting here leaves the shared game untouched.
            TestGame lGame = new TestGame();
            PG2DParticleSystem lSystem = new PG2DParticleSystem();
            lSystem.InitWithThreading(lGame, 16f / 9, null, new SpriteBatch(TestGame.Shared.GraphicsDevice), 64, "Particles");
            Texture2D lDot = Dot();
            AddBurst(lSystem, lDot);
            // a render right after the signal waits for the update it started
            for (int i = 0; i < 50; i++)
            {
                lSystem.AddParticle(Vector2.Zero, Vector2.One, lDot, false, false, 1, 1, Vector4.One);
                lSystem.UpdateAsync(0.05f);
                lSystem.HoldUntilProcessingHasFinished();
                // After the hold returns, the particle added just before the signal must already
                // have been updated.
                Assert.True(lSystem.mLastParticle.mbHadUpdate);
            }
            // Updates are signalled until every particle has expired, within 5 seconds.
            Assert.True(TestGame.WaitFor(() =>
            {
                lSystem.UpdateAsync(0.05f);
                return lSystem.getNumUsedParticles() == 0;
            }, 5000));

            // The sleeps give the update thread time to stop, and then time to have wrongly run an
            // update.
            lGame.RaiseExiting();
            Thread.Sleep(100);
            int lnParticle = lSystem.AddParticle(Vector2.Zero, Vector2.One, Dot(), false, false, 1, 1, Vector4.One);
            lSystem.UpdateAsync(0.05f);
            Thread.Sleep(100);
            Assert.False(lSystem.maParticle[lnParticle].mbHadUpdate);
        }

        [Fact]
        public void FountainLoadsItsContentAndItsOrbsFallAndBounce()
        {
            PGParticleSystem lFountain = new PGParticleSystem();
            lFountain.Init(16f / 9, TestGame.Shared.Content);
            lFountain.Load();
            Assert.NotNull(lFountain.maModels[0]);

            // maParticle is private to PGParticleSystem, so the first orb is taken by reflection.
            PGParticle lOrb = ((PGParticle[])typeof(PGParticleSystem).GetField("maParticle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lFountain))[0];
            GameTime lTime = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 30f));
            bool lbFell = false;
            bool lbBounced = false;
            // At most 300 steps of 1/30 s, ten seconds of game time.
            for (int i = 0; i < 300 && !lbBounced; i++)
            {
                float lrFalling = lOrb.mMomentum.Y;
                lFountain.Update(lTime, new Vector3(0, 20, 60), Vector3.Zero);
                lbFell |= lOrb.mbActive && lOrb.mMomentum.Y < 0;
                // A bounce is a fall that turns into a rise at or below y 0, after the orb was
                // seen falling while active.
                lbBounced = lbFell && lrFalling < 0 && lOrb.mMomentum.Y > 0 && lOrb.mPos.Y <= 0;
            }
            Assert.True(lbBounced);
        }

        [Fact]
        public void CameraConvergesOnItsTargetWithinItsLimits()
        {
            XNARenderProperties lCamera = new XNARenderProperties(16f / 9, null, TestGame.Shared.mGraphics);
            lCamera.SetCameraPos(new Vector3(100, 0, 0));
            lCamera.SetCameraTarget(new Vector3(0, 0, -50));
            lCamera.UpdateViewAndProjection();
            // Each update moves the current position and target 1/25 of the way: 100/25 = 4 here
            // and -50/25 = -2 for the target.
            Assert.Equal(4, lCamera.mCurrCameraPos.X, 3);
            // looking from (4,0,0) at (0,0,-2): the view direction crossed with up
            Assert.Equal(new Vector3(2, 0, -4), lCamera.mCameraRight);
            lCamera.UpdateViewAndProjection();
            // The remaining gaps are 96 and -48, so the next step adds another 1/25 of each.
            Assert.Equal(4 + 96 / 25f, lCamera.mCurrCameraPos.X, 3);
            Assert.Equal(-2 - 48 / 25f, lCamera.mCurrCameraTarget.Z, 3);

            lCamera.StoreCameraState();
            Vector3 lPos = lCamera.mCurrCameraPos;
            lCamera.UpdateViewAndProjection();
            // Restoring undoes the update made after storing.
            lCamera.RestoreCameraState();
            Assert.Equal(lPos, lCamera.mCurrCameraPos);

            // The field of view is clamped to 10–179 on update.
            lCamera.mFov = 200;
            lCamera.UpdateViewAndProjection();
            Assert.Equal(179, lCamera.mFov);
            lCamera.mFov = 1;
            lCamera.UpdateViewAndProjection();
            Assert.Equal(10, lCamera.mFov);

            // With no graphics, the update throws a plain Exception.
            lCamera.mGraphics = null;
            Assert.Throws<Exception>(() => lCamera.UpdateViewAndProjection());
        }

        [Fact]
        public void AnglesAndVectorsAgree()
        {
            XNARenderProperties lCamera = new XNARenderProperties(1, null, null);
            Vector2 lRotated = lCamera.RotatePoint(new Vector2(1, 0), MathHelper.PiOver2);
            Assert.Equal(0, lRotated.X, 4);
            Assert.Equal(1, lRotated.Y, 4);
            // Angles are returned in 0 to 2π, so (0,-1) gives 3π/2, not -π/2.
            Assert.Equal(MathHelper.PiOver2, lCamera.VectorToAngle(new Vector2(0, 2)), 4);
            Assert.Equal(MathHelper.Pi, lCamera.VectorToAngle(new Vector2(-1, 0)), 4);
            Assert.Equal(3 * MathHelper.PiOver2, lCamera.VectorToAngle(new Vector2(0, -1)), 4);
            // AngleToVector turns π/2 into (-1,0), not the (0,1) that VectorToAngle maps to π/2.
            Vector2 lLeft = lCamera.AngleToVector(MathHelper.PiOver2);
            Assert.Equal(-1, lLeft.X, 4);
            Assert.Equal(0, lLeft.Y, 4);
        }

        [Fact]
        public void CentreModelMovesTheOrbToTheOrigin()
        {
            // A new ContentManager keeps its own cache, so this copy of the model is not the one
            // the shared Content hands out.
            Model lOrb = new ContentManager(TestGame.Shared.Services, "Content").Load<Model>("laser_orb");
            Assert.NotEqual(0, Centre(lOrb).Length(), 3);
            new XNARenderProperties(1, null, null).CentreModel(lOrb);
            Assert.Equal(0, Centre(lOrb).Length(), 3);
        }

        private static Vector3 Centre(Model lModel)
        {
            Matrix[] laTransforms = new Matrix[lModel.Bones.Count];
            lModel.CopyAbsoluteBoneTransformsTo(laTransforms);
            // Mesh bounding spheres are moved by their bones' absolute transforms and merged; the
            // result's centre is the model's centre.
            return lModel.Meshes.Select(m => m.BoundingSphere.Transform(laTransforms[m.ParentBone.Index])).Aggregate(BoundingSphere.CreateMerged).Center;
        }
    }
}
