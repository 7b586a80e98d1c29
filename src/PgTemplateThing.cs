/*
 * Allocates a fixed table of 1024 integers, zeroed in the constructor. Init stores the aspect
 * ratio and content manager, and Load, Render and Update take the same arguments as
 * PGParticleSystem's methods but have empty bodies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    public class PgTemplateThing
    {
        const int V_MAX_THINGS = 1024;
        int[] maThing;
        float mAspectRatio;
        ContentManager mContent;

        public PgTemplateThing()
        {
            maThing = new int[V_MAX_THINGS];
            for (int i1 = 0; i1 < V_MAX_THINGS; i1++)
                maThing[i1] = 0;
        }

        public void Init(float aspectRatio, ContentManager Content)
        {
            mAspectRatio = aspectRatio;
            mContent = Content;
        }
        public void Load()
        {

        }

        public void Render()
        {

        }

        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {

        }
    }
}
