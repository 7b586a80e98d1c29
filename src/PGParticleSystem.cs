/*
 * A pool of 4096 model particles fed by a built-in fountain emitter. Init must run first to fill
 * the pool and allocate the model table. Load then fetches the shader and the model in slot 0 that
 * spawned particles use. Each Update records the camera, sometimes spawns a particle and steps the
 * whole pool; Render then draws the active model particles through DrawModel using that camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using XNACommon;

namespace XNACommon
{
    public class PGParticleSystem
    {
        const int V_NUM_PARTICLES = 4096;
        const int V_NUM_MODELS = 16;
        float mAspectRatio;
        ContentManager mContent;
        PGParticle[] maParticle;
        public Model[] maModels;
        Random mRand;
        Vector3 mCamTarg;
        Vector3 mCamPos;
        Effect SpriteBatchEffect;


        public void Init(float lAspectRatio, ContentManager lContent)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;

            // Create a new particle system
            maParticle = new PGParticle[V_NUM_PARTICLES];
            for (int lnParticle = 0; lnParticle < V_NUM_PARTICLES; lnParticle++)
            {
                maParticle[lnParticle] = new PGParticle();
                maParticle[lnParticle].Init(lContent, lAspectRatio);
            }
            mRand = new Random();
            maModels = new Model[V_NUM_MODELS];
        }

        public void Load()
        {   
            SpriteBatchEffect = mContent.Load<Effect>("AdditiveSpriteShader");

            // Update spawns particles with slot 0, so Load should run before the first Update.
            maModels[0] = mContent.Load<Model>("laser_orb");
        }

        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {
            mCamPos = lCamPos;
            mCamTarg = lCamTarg;

            Vector3 lRandPos;
            Vector3 lRandMomentum;

            // Create new particles 
            if (mRand.Next(10) < 2)
            {
                // Next(10) < 2 spawns on about one call in five. Because Next's upper bound is
                // exclusive, position components fall in -1..1, 1..2 and -1..1, and momentum in
                // -15..15, 11..14 and -15..15.
                lRandPos = new Vector3(mRand.Next(-1, 2), mRand.Next(1, 3), mRand.Next(-1, 2));
                lRandMomentum = new Vector3(mRand.Next(-15, 16), mRand.Next(11, 15), mRand.Next(-15, 16));
                // When every slot is active this returns 0, and that particle is replaced.
                int lnFreeSlot = GetFreeParticleSlot();
                maParticle[lnFreeSlot].Activate(lRandPos, lRandMomentum, true, true, 10.0f, maModels[0]);
                maParticle[lnFreeSlot].mbBounceOffZeroY = true;
            }

            // Update the particles
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Every slot is stepped; inactive particles return from Update without change.
            for (int i = 0; i < V_NUM_PARTICLES; i++)
                maParticle[i].Update(elapsedSeconds);
        }

        /// <summary>
        /// returns the next free spot in our particle array, 
        /// if the array if full, we overwrite the first particle.
        /// </summary>
        public int GetFreeParticleSlot()
        {
            for (int i = 0; i < V_NUM_PARTICLES; i++)
            {
                if (!maParticle[i].mbActive)
                    return i;
            }
            return 0;
        }
        public void Render()
        {
            for (int lnParticle = 0; lnParticle < V_NUM_PARTICLES; lnParticle++)
            {
                // Particles holding a sprite texture are skipped; only model particles are drawn.
                if (maParticle[lnParticle].mbActive && maParticle[lnParticle].mSpriteTexture == null)
                    DrawModel(maParticle[lnParticle].mModel,
                        maParticle[lnParticle].mPos, maParticle[lnParticle].mRotation,
                        maParticle[lnParticle].mBasicEffect);
            }
        }

        public void DrawModel(Model m, Vector3 lPos, Vector3 lRot, BasicEffect lEffect)
        {
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            // Uses a 45 degree field of view with near and far planes at 1 and 10000. The camera
            // comes from the last Update call, so Update must run before Render.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), mAspectRatio, 1.0f, 10000.0f);
            Matrix view = Matrix.CreateLookAt(mCamPos, mCamTarg, Vector3.Up);
            Matrix world;

            // Matrices apply left to right: the particle's X, Y and Z rotations, then the mesh's
            // bone transform, then translation to the particle's position.
            world = Matrix.CreateRotationX(lRot.X) * Matrix.CreateRotationY(lRot.Y) * Matrix.CreateRotationZ(lRot.Z);

            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The cast throws InvalidCastException if a mesh uses an effect other than
                    // BasicEffect.
                    BasicEffect be = (BasicEffect)effect;
                    be.EnableDefaultLighting();

                    be.View = view;
                    be.Projection = projection;

                    be.World = world * transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(lPos);
                }
                mesh.Draw();
            }
        }
    }
}
