/*
 * A fading labelled icon: Update moves a timer toward its maximum while mActive is set and back
 * toward zero otherwise. Render turns that timer into the alpha for both the centred texture and
 * its title text, so the button fades in and out over mMaxActiveTime seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    public class InfoButton
    {
        private Texture2D mTexture;

        public string mTitle;

        private Vector2 mPosition;
        private SpriteBatch mSpriteBatch;
        private Random mRand;
        private SpriteFont mFont;

        public bool mActive;
        public float mActiveTimer;

        public bool mbSelected;

        /// <summary>
        /// Fade duration in seconds; Render divides by it, so it must be non-zero.
        /// </summary>
        public float mMaxActiveTime = 0.2f;

        public InfoButton(SpriteFont font, SpriteBatch spriteBatch, Texture2D texture, string text, Vector2 position)
        {
            mTexture = texture;
            mTitle = text;
            mPosition = position;
            mSpriteBatch = spriteBatch;
            mFont = font;
            mRand = new Random();

            return;
        }

        public  void Render()
        {
            Color lColor = Color.White;
            // Alpha is the timer's fraction of the fade: with the default 0.2 and a timer of 0.1,
            // A = 127.
            lColor.A = (byte)(255.0f * mActiveTimer / mMaxActiveTime);
            mSpriteBatch.Draw(mTexture, mPosition, null, lColor, 0.0f, new Vector2(mTexture.Width / 2,
                                                        mTexture.Height / 2), 0.3f, SpriteEffects.None, 0.0f);

            float lrFontYFix = -14.0f;  // can't get this to sit right in the middle. not sure why.
            Menu.DrawStringStatic(mSpriteBatch, mFont, mPosition + new Vector2(23, lrFontYFix), mTitle, lColor, 1.0f, Menu.eAlignment.Left, true);
        }
        public void Update(float timeStep)
        {
            if (mActive)
                mActiveTimer += timeStep;
            else
                mActiveTimer -= timeStep;

            // Clamping keeps the alpha fraction within 0..1, so the byte cast in Render stays in
            // range.
            if (mActiveTimer > mMaxActiveTime)
                mActiveTimer = mMaxActiveTime;
            else if (mActiveTimer < 0.0f)
                mActiveTimer = 0.0f;

            return;
        }

    }
}
