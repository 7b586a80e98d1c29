/*
 * A 3D particle that carries either a sprite texture or a model, depending on which Activate
 * overload starts it. Init stores context and a downward gravity, and Activate resets motion and
 * lifetime. Update, called each frame, moves the position and a rotation that follows it, applies
 * friction, gravity and an optional floor bounce, and clears mbActive when the lifetime runs out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    public class PGParticle
    {
        float mAspectRatio;
        ContentManager mContent;
        public Vector3 mPos;
        public Vector3 mMomentum;
        public bool mbActive;
        public Model mModel;
        public Vector3 mRotation;
        public Texture2D mSpriteTexture;
        bool mbGravity;
        bool mbFriction;
        float mrLifeSpan;
        public Vector3 mGravityDir;
        public BasicEffect mBasicEffect;
        public bool mbBounceOffZeroY;
        public Vector2 mSpriteTextureOrigin;

        public void Particle()
        {
            mbActive = false;
        }

        /// <summary>
        /// This overload reads the texture size for the centre origin, so the texture must be
        /// non-null.
        /// </summary>
        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan,
            Texture2D lSpriteTexture)
        {
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            mRotation = mPos;
            mSpriteTexture = lSpriteTexture;
            mSpriteTextureOrigin = new Vector2(mSpriteTexture.Width / 2.0f,
                mSpriteTexture.Height / 2.0f);
            mbActive = true;
            mModel = null;
        }

        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan,
            Model lModel)
        {
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            mRotation = mPos;

            mModel = lModel;
            mbActive = true;

            mSpriteTexture = null;
            mSpriteTextureOrigin = Vector2.Zero;
        }

        public void Init(ContentManager lContent, float lAspectRatio)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            mGravityDir = new Vector3(0.0f, -5.0f, 0.0f);
            mbActive = false;
            mbBounceOffZeroY = false;
        }

        /// <summary>
        /// Step through the effect. This needs to be called every frame
        /// </summary>
        /// <param name="elapsedSeconds"></param>
        public void Update(float elapsedSeconds)
        {
            if (mbActive)
            {
                mPos += (mMomentum * elapsedSeconds);
                // Rotation starts equal to the position and advances by the same vector, so spin
                // follows velocity.
                mRotation += (mMomentum * elapsedSeconds);

                if (mbFriction)
                    mMomentum *= 0.99f;

                mrLifeSpan -= elapsedSeconds;
                // Deactivation does not end this call; the bounce and gravity below still run once
                // more.
                if (mrLifeSpan <= 0)
                    mbActive = false;

                // The floor is fixed at Y = 0, and the bounce keeps full speed with no damping.
                if (mbBounceOffZeroY && mPos.Y <= 0 && mMomentum.Y < 0)
                    mMomentum.Y = -mMomentum.Y;

                if (mbGravity)
                    mMomentum = mMomentum + mGravityDir * elapsedSeconds;
            }
        }
    }
}
