/*
 * Supplies sprite-sheet source rectangles and a single 2D sprite particle. XNAUVCoord slices a
 * texture into a row-major grid of equal cells, either precomputed into a bank or worked out on
 * demand by the static GetSprite. A PG2DParticle is set up by Init and started by Activate, which
 * takes the whole texture as its one cell and resets the tunable fields to defaults. Update then
 * advances it each frame, moving, spinning, fading, scaling, bouncing and pulling it until its
 * lifetime runs out or its scale drops below zero. Callers adjust the public fields between
 * Activate and the first Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    public class XNAUVCoord
    {
        /// <summary>
        /// Cells are stored row-major: index = row * HorizontalSpriteCount + column.
        /// </summary>
        Rectangle[] spritebank = null;
        public int mnMaxSprites;
        int horsize, versize;
        public int HorizontalSpriteCount
        {
            get
            {
                return horsize;
            }
        }

        public int VerticalSpriteCount
        {
            get
            {
                return versize;
            }
        }

        public XNAUVCoord()
        {
            spritebank = null;
            horsize = versize = 0;
        }
        /// <summary>
        /// Integer division drops leftover pixels: a 256x128 texture cut into 32x32 cells gives 8
        /// columns, 4 rows and 32 rectangles, with cell 10 at (64, 32).
        /// </summary>
        public XNAUVCoord(Texture2D lTex, int SpriteX, int SpriteY)
        {
            int TexX = lTex.Width;
            int TexY = lTex.Height;

            horsize = TexX / SpriteX;
            versize = TexY / SpriteY;

            spritebank = new Rectangle[horsize * versize];

            mnMaxSprites = horsize * versize;
            for (int tb = 0; tb < versize; tb++)
            {
                for (int ta = 0; ta < horsize; ta++)
                {
                    spritebank[(tb * horsize) + ta] = new Rectangle(ta * SpriteX, tb * SpriteY, SpriteX, SpriteY);
                }
            }
        }

        /// <summary>
        /// Builds the same grid as the texture constructor from explicit sizes, so no texture
        /// object is needed.
        /// </summary>
        public XNAUVCoord(int TexX, int TexY, int SpriteX, int SpriteY)
        {
            horsize = TexX / SpriteX;
            versize = TexY / SpriteY;

            spritebank = new Rectangle[horsize * versize];

            mnMaxSprites = horsize * versize;
            for (int tb = 0; tb < versize; tb++)
            {
                for (int ta = 0; ta < horsize; ta++)
                {
                    spritebank[(tb * horsize) + ta] = new Rectangle(ta * SpriteX, tb * SpriteY, SpriteX, SpriteY);
                }
            }
        }

        public Rectangle GetSprite(int SpriteIndex)
        {
            // Indexes at or past the cell count are clamped to the last cell.
            if (SpriteIndex >= mnMaxSprites) // check if sprite exists and if not return a default one
                SpriteIndex = mnMaxSprites - 1;

            return spritebank[SpriteIndex];
        }

        /// <summary>
        /// Computes one cell without building a bank or clamping: for 256x128 with 32x32 cells,
        /// index 10 gives column 10 % 8 = 2 and row 10 / 8 = 1, so (64, 32, 32, 32).
        /// </summary>
        public static Rectangle GetSprite(int TexX, int TexY, int SpriteX, int SpriteY, int SpriteIndex)
        {
            int horsize = TexX / SpriteX;
            int versize = TexY / SpriteY;

            int x = SpriteIndex % horsize;
            int y = SpriteIndex / horsize;
            Rectangle ret = new Rectangle(x * SpriteX, y * SpriteY, SpriteX, SpriteY);
            return ret;
        }
    }

    public class PG2DParticle
    {
        float mAspectRatio;
        ContentManager mContent;
        public Vector3 mPos;
        public Vector3 mMomentum;
        public bool mbActive;
        public Model mModel;
        public float mrRotation;
        public Texture2D mSpriteTexture;
        public Vector2 mSpriteTextureOrigin;
        public Rectangle mSourceRectangle;
        public float mrScale;
        public float mrFadeAfter;
        public float mrAlpha;
        public int mArrayIndex;
        public float mrBaseAlpha;
        public float mrMaxScale;
        public float mrScaleRate;
        public Vector4 mColor;
        public Vector4 mColorMod;
        public float mRotSpeed;
        public float mrFriction;
        public bool mbGravity;
        private bool mbFriction;
        float mrLifeSpan;
        float mrOriginalLife;
        public float mrDelay;
        public bool mbHadUpdate;
        public Vector3 mGravityDir;
        public BasicEffect mBasicEffect;
        public bool mbBounceOffZeroY;
        public bool mbFaceDir;
        public float WhereIsZeroY;
        public Color mDrawColor;
        public void Particle()
        {
            mbActive = false;
        }

        /// <summary>
        /// Points the sprite along its 2D momentum. Update calls this every frame while mbFaceDir
        /// is set, so the angle tracks changes in velocity. A zero momentum gives rotation 0.
        /// </summary>
        public void SetFaceDirOn()
        {
            mbFaceDir = true;

            Vector2 dir = new Vector2(mMomentum.X, mMomentum.Y);

            if (dir.X != 0.0f || dir.Y != 0.0f)
            {
                dir.Normalize();
                mrRotation = VectorToAngle(dir);
            }
            else
            {
                mrRotation = 0.0f;
            }
        }

        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan,
            Texture2D lSpriteTexture, float lrScale)
        {
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            mrOriginalLife = lLifeSpan;
            // The starting rotation comes from the position, so a particle at (10, 20) starts at
            // 30 radians.
            mrRotation = mPos.X + mPos.Y;
            mSpriteTexture = lSpriteTexture;
            if (mSpriteTexture != null)
            {
                mSpriteTextureOrigin = new Vector2(mSpriteTexture.Width / 2.0f,
                    mSpriteTexture.Height / 2.0f);

                // With the cell size equal to the texture size the grid is 1x1, so the source
                // rectangle is the whole texture.
                mSourceRectangle = XNAUVCoord.GetSprite(mSpriteTexture.Width, mSpriteTexture.Height,
                    mSpriteTexture.Width, mSpriteTexture.Height, 0);
            }

            mrScale = lrScale;

            // A null texture leaves the particle inactive, so Update does nothing for it.
            mbActive = mSpriteTexture != null;

            mModel = null;

            mbFaceDir = false;

            mColor = Vector4.One;

            mrBaseAlpha = 0.0f;

            mRotSpeed = 0.0f;

            // Fading starts once half the life has passed; see the lifetime step in Update.
            mrFadeAfter = lLifeSpan / 2.0f;
            mrFriction = 0.98f;

            mrAlpha = 255;

            mrMaxScale = lrScale * 2.0f;
            mrScaleRate = 0.0f;

            // Replaces the gravity set in Init; momentum gains 32 units per second toward larger
            // Y.
            mGravityDir = new Vector3(0.0f, 32.0f, 0.0f);

            mbHadUpdate = false;

            mbBounceOffZeroY = false;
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
        /// Returns an angle in radians from atan(y/x), adding pi when x is negative to reach the
        /// left half-plane: (1, 1) gives pi/4 and (-1, 0) gives pi. With x zero, a positive y gives
        /// pi/2 and anything else gives 3pi/2.
        /// </summary>
        private float VectorToAngle(Vector2 lVector)
        {
            float lrAngle = 0.0f;
            if (lVector.X != 0)
            {
                lrAngle = (float)Math.Atan(lVector.Y / lVector.X);
                if (lVector.X < 0)
                    lrAngle += (float)Math.PI;
            }
            else if (lVector.Y > 0)
                lrAngle = (float)Math.PI / 2.0f;
            else
                lrAngle = ((float)Math.PI * 3.0f) / 2.0f;

            return lrAngle;
        }

        /// <summary>
        /// Step through the effect. This needs to be called every frame
        /// </summary>
        /// <param name="lrStep"></param>
        public void Update(float lrStep)
        {
            if (mbActive)
            {
                // While a delay remains the particle neither moves nor ages, and mbHadUpdate stays
                // false until the delay has run out.
                if (mrDelay > 0.0f)
                {
                    mrDelay -= lrStep;
                    return;
                }

                mbHadUpdate = true;

                mPos += mMomentum * lrStep;

                // Face-direction and constant spin both write mrRotation, so setting both throws.
                if (mbFaceDir && mRotSpeed != 0.0f)
                    throw new Exception("Please choose rotation speed OR FaceDir!");

                if (mbFaceDir)
                {
                    SetFaceDirOn();
                }
                else
                    mrRotation += mRotSpeed;

                // Friction multiplies momentum once per call (0.98 by default), whatever the step
                // length.
                if (mbFriction)
                    mMomentum *= mrFriction;

                // disable particles who have reached time limit
                mrLifeSpan -= lrStep;
                // Once life is gone the particle deactivates and skips the rest of the step.
                // Otherwise, in the second half of life, alpha falls linearly: with life 4 and
                // mrFadeAfter 2, at 1 second left alpha = 255 * 1 / 2 = 127.5.
                if (mrLifeSpan <= 0.0f)
                {
                    mbActive = false;
                    return;
                }
                else
                // fade out alpha if close to end of life
                if (mrLifeSpan < mrOriginalLife-mrFadeAfter)
                    mrAlpha = 255.0f * (mrLifeSpan / (mrOriginalLife-mrFadeAfter));

                mColor += (mColorMod * lrStep);

                // Scale changes only while at or below mrMaxScale, which defaults to twice the
                // start scale. A negative mrScaleRate shrinks it, and dropping below zero ends the
                // particle.
                if (mrScale <= mrMaxScale)
                {
                    mrScale += mrScaleRate * lrStep;

                    if (mrScale > mrMaxScale)
                        mrScale = mrMaxScale;

                    if (mrScale < 0.0f)
                    {
                        mbActive = false;
                        return;
                    }
                }

                // A bounce needs the particle past WhereIsZeroY while still moving toward larger
                // Y. It reflects and damps the vertical speed, so 40 becomes -30, and snaps the
                // position back onto the line.
                if (mbBounceOffZeroY && mPos.Y > WhereIsZeroY && mMomentum.Y > 0)
                {
                    mMomentum.Y = -mMomentum.Y;
                    mMomentum.Y *= 0.75f;
                    mPos.Y = WhereIsZeroY;
                }


                // Gravity is added after the move, so it changes the next frame's displacement.
                if (mbGravity)
                    mMomentum = mMomentum + mGravityDir * lrStep;
            }
        }
    }
}
