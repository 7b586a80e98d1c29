/*
 * Runs a gamepad-driven menu that draws a title and a column or row of items, moves the selection
 * with the D-pad, and fades the whole screen to and from black. The owner adds items through
 * AddNewButton, AddNewOnOffItem or AddNewNumberSelectItem, each of which re-lays out every item,
 * then calls Update once per frame and Draw afterwards. Update advances the screen fade first.
 * Only while the menu is enabled does it go on to read input, handle the B button, update items
 * and, in horizontal mode, slide the row so the selected item moves to the centre. mTimeActive and
 * mTimeInactive drive the menu's own alpha fade-in and fade-out. Draw opens and closes its own
 * SpriteBatch, so it must not be called while another batch on the same SpriteBatch is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNACommon;

namespace XNACommon
{
    public class Menu
    {
        public string mMenuTitle = "UNTITLED";
        public SpriteBatch mSpriteBatch;
        public SpriteFont mFont;
        public XNAInputController mInputController;
        public bool mEnabled;
        /// <summary>
        /// Pixels between item centres: 70 for vertical menus and 50 for horizontal ones, set in
        /// the constructor; horizontal layout multiplies it by half of each title's length.
        /// </summary>
        public int mItemSpacing;       
        public int mYOffset;
        public int mXOffset;
        /// <summary>
        /// Seconds since the menu was enabled; Draw divides it by 0.3, so the menu fades in over
        /// 0.3 s.
        /// </summary>
        public float mTimeActive;
        /// <summary>
        /// Seconds since the menu was disabled; it starts at 10 so a new menu is not drawn until
        /// enabled, stops growing once it reaches 10, and is reset to 0 on every enabled Update.
        /// </summary>
        public float mTimeInactive;
        /// <summary>
        /// Only presses on this pad move the selection or trigger back.
        /// </summary>
        public PlayerIndex mActivePadIndex = PlayerIndex.One;
        public delegate void SetFloatValue(float value);
        public delegate void SetIntegerValue(int value);
        public delegate void VoidCallback();
        public VoidCallback  mBackPressedCallback;
        public enum eAlignment
        {
            Left,
            Center,
            Right
        }
        public eAlignment mItemAlignment = eAlignment.Center;
        public eAlignment mTitleAlignment = eAlignment.Center;
        private Vector2 mTitlePosition;
        /// <summary>
        /// Defaults replaced by the constructor; used for layout, for centring and for the
        /// full-screen fade rectangle.
        /// </summary>
        private int mScreenWidth = 1280;
        private int mScreenHeight = 720;
        private List<BasicMenuItem> maBasicMenuItems;
        private int mSelectedItemIndex;
        /// <summary>
        /// True lays the items out in a row navigated with left/right, clamped at the ends; false
        /// stacks them in a column navigated with up/down, wrapping around.
        /// </summary>
        private bool mHorizontalSelect = false;

        public Menu(SpriteBatch spriteBatch, XNAInputController inputController, GraphicsDevice graphics, string title, SpriteFont font, bool horizontalSelect, int screenWidth, int screenHeight)
        {
            mSpriteBatch = spriteBatch;
            mInputController = inputController;
            mHorizontalSelect = horizontalSelect;
            mSelectedItemIndex = 0;
            mFont = font;
            mScreenWidth = screenWidth;
            mScreenHeight = screenHeight;

            if (!horizontalSelect)
                mItemSpacing = 70;
            else
                mItemSpacing = 50;

            mMenuTitle = title;
            mTimeInactive = 10;

            maBasicMenuItems = new List<BasicMenuItem>();

            // A 1x1 white texture that Draw stretches over the screen and tints black for the fade
            // overlay.
            mOverlayTexture = new Texture2D(graphics, 1, 1);
            mOverlayTexture.SetData(new Color[] { Color.White });
        }

        public void LoadContent()
        {
        }

        /// <summary>
        /// Only a change from disabled to enabled resets the selection to the first item, zeroes
        /// mTimeActive and resets each item's scale with only item 0 treated as selected; other
        /// calls just store the flag.
        /// </summary>
        public void enable(bool enable)
        {
            if (mEnabled != enable)
            {
                if (enable)
                {
                    mSelectedItemIndex = 0;
                    int itemidx = 0;
                    mTimeActive = 0;

                    foreach (BasicMenuItem item in maBasicMenuItems)
                    {
                        item.resetScaleTime(itemidx == mSelectedItemIndex);
                        itemidx++;
                    }
                }              
            }

            mEnabled = enable;
        }

        public bool mFadingToBlack = false;
        public bool mFadingFromBlack = false;
        /// <summary>
        /// Seconds for the fade-out; the fade-in that follows reuses it, because the timer then
        /// counts back down from this value.
        /// </summary>
        public float mFadeToBlackDuration = 0.2f;
        /// <summary>
        /// Rises from 0 to mFadeToBlackDuration while fading to black, then falls back to 0; Draw
        /// turns timer/duration into the overlay alpha.
        /// </summary>
        public float mFadeToBlackTimer = 0;
        private Texture2D mOverlayTexture;
        public VoidCallback mCallbackOnceFaded = null;

        /// <summary>
        /// If this is called while a fade from black is still running, that fade-in finishes first,
        /// because UpdateFade handles it before the fade-out.
        /// </summary>
        public void FadeToBlack(float duration, VoidCallback callbackOnceFaded)
        {
            mFadingToBlack = true;
            mFadeToBlackDuration = duration;
            mCallbackOnceFaded = callbackOnceFaded;
        }

        public void Update(float timeStep)
        {

            // The fade runs even while the menu is disabled, so a fade callback that disables this
            // menu still sees the screen fade back in.
            UpdateFade(timeStep);

            if (!mEnabled)
            {
                if (mTimeInactive < 10)
                {
                    mTimeInactive += timeStep;
                }

                return;
            }

            UpdateItemSelection();

            // A B press that disabled the menu ends the frame before mTimeInactive is zeroed, so
            // the menu's fade-out starts counting on the next Update.
            if (CheckForQuitPressed())
                return;

            UpdateItems(timeStep);

            if (mHorizontalSelect)
                UpdateHorizontalPositioning(timeStep);

            mTimeInactive = 0;
            mTimeActive += timeStep;
        }

        public void Draw()
        {
            // Keeps drawing for 3 s after the menu is disabled so the 0.3 s fade-out can play;
            // past that, nothing of the menu is drawn.
            if (mTimeInactive <= 3)
            {
                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // Enabled: 0.15 s active gives a ratio of 0.5. Disabled: mTimeInactive of 0.15
                // gives 1 - 0.5 = 0.5, and from 0.3 s on the ratio clamps to 0.
                float fadeInRatio = (mTimeActive / 0.3f);
                if (mTimeInactive > 0)
                {
                    fadeInRatio = 1.0f - (mTimeInactive / 0.3f);
                }

                if (fadeInRatio >= 1)
                    fadeInRatio = 1;
                if (fadeInRatio < 0)
                    fadeInRatio = 0;

                Color titleCol = Color.Red;
                titleCol.A = (byte)(255 * fadeInRatio);

                // The title is drawn at scale 2 with a drop shadow.
                DrawString(mTitlePosition, mMenuTitle, titleCol, 2, mTitleAlignment,true);

                foreach (BasicMenuItem item in maBasicMenuItems)
                {
                    item.Draw(fadeInRatio);
                }

                mSpriteBatch.End();
            }

            if (mFadingFromBlack || mFadingToBlack)
            {
                mSpriteBatch.Begin();
                Color col = Color.Black;
                // For example, a timer of 0.1 with a duration of 0.2 gives alpha 127 (255 * 0.5,
                // truncated).
                col.A = (byte)(255 * (mFadeToBlackTimer / mFadeToBlackDuration));
                Rectangle r = new Rectangle(0, 0, mScreenWidth, mScreenHeight);
                mSpriteBatch.Draw( mOverlayTexture, r, col);
                mSpriteBatch.End();
            }

        }

        /// <summary>
        /// Fading from black is handled first and returns early. Fading to black switches straight
        /// into fading from black once the timer passes the duration, so each FadeToBlack gives a
        /// full out-and-back cycle.
        /// </summary>
        private void UpdateFade(float timeStep)
        {
            if (mFadingFromBlack)
            {
                mFadeToBlackTimer -= timeStep;
                if (mFadeToBlackTimer < 0)
                {
                    mFadeToBlackTimer = 0;
                    mFadingFromBlack = false;
                }
                return;
            }
            if (mFadingToBlack)
            {
                mFadeToBlackTimer += timeStep;
                if (mFadeToBlackTimer > mFadeToBlackDuration)
                {
                    mFadeToBlackTimer = mFadeToBlackDuration;
                    mFadingToBlack = false;
                    mFadingFromBlack = true;

                    // Runs the callback at the moment the screen is fully black, then clears it.
                    if (mCallbackOnceFaded != null)
                    {
                        mCallbackOnceFaded();
                        mCallbackOnceFaded = null;
                    }
                }
            }
        }

        private void updateItemPositions()
        {
            if (!mHorizontalSelect)
            {
                int xPos = mXOffset + mScreenWidth / 2;
                // For 5 items with spacing 70, height 720 and offset 0, the integer 5/2 = 2 gives
                // a first y of 360 - 140 = 220, items at 220 to 500, and the title at 150.
                int yPos = mYOffset + mScreenHeight / 2 - (maBasicMenuItems.Count / 2 * mItemSpacing);

                mTitlePosition = new Vector2(xPos, yPos - 70);

                foreach (BasicMenuItem item in maBasicMenuItems)
                {
                    item.setPosition(new Vector2(xPos, yPos));
                    yPos += mItemSpacing;
                }
            }
            else
            {
                // Each item moves x forward by half its title length times the spacing, both
                // before and after its placement, so longer titles get wider slots; "PLAY" with
                // spacing 50 takes 100 px on each side. mXOffset is not used here.
                int xPos = mScreenWidth / 2 - (maBasicMenuItems.Count / 2 * mItemSpacing);
                int yPos = mYOffset + mScreenHeight - mScreenHeight / 6;

                mTitlePosition = new Vector2(xPos, yPos - 70);

                foreach (BasicMenuItem item in maBasicMenuItems)
                {
                    xPos += (item.mTitle.Length / 2) * mItemSpacing;
                    item.setPosition(new Vector2(xPos, yPos));
                    xPos += (item.mTitle.Length/2) * mItemSpacing;
                }
            }
        }

        /// <summary>
        /// Only one direction is honoured per frame, with right/down checked first. Vertical menus
        /// wrap around at both ends, and horizontal menus clamp at them.
        /// </summary>
        private void UpdateItemSelection()
        {
            if (mHorizontalSelect)
            {
                if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mActivePadIndex))
                    mSelectedItemIndex++;
                else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mActivePadIndex))
                    mSelectedItemIndex--;
            }
            else
            {
                if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_DOWN, (int)mActivePadIndex))
                    mSelectedItemIndex++;
                else if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_UP, (int)mActivePadIndex))
                    mSelectedItemIndex--;
            }

            if (mSelectedItemIndex >= maBasicMenuItems.Count())
            {
                if (mHorizontalSelect)
                    mSelectedItemIndex = maBasicMenuItems.Count() - 1;
                else
                    mSelectedItemIndex = 0;
            }

            if (mSelectedItemIndex < 0)
            {
                if (mHorizontalSelect)
                    mSelectedItemIndex = 0;
                else
                    mSelectedItemIndex = maBasicMenuItems.Count() - 1;
            }
        }

        private bool CheckForQuitPressed()
        {
            if (mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, (int)mActivePadIndex))
            {
                if (mBackPressedCallback != null)
                {
                    mBackPressedCallback();
                }

                // mTimeActive is still 0 on the first Update after enabling, so a B press on that
                // frame runs the callback but leaves the menu enabled.
                if (mTimeActive > 0 && mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_B, (int)mActivePadIndex))
                {
                    enable(false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every addition recomputes all positions from the base layout, which also undoes any
        /// sliding done by UpdateHorizontalPositioning.
        /// </summary>
        public void AddItem(BasicMenuItem newItem)
        {
            maBasicMenuItems.Add(newItem);
            updateItemPositions();
        }

        private void UpdateItems(float timeStep)
        {
            int itemidx = 0;
            foreach (BasicMenuItem item in maBasicMenuItems)
            {
                // Only the item at mSelectedItemIndex is told that it is selected.
                item.Update(timeStep, itemidx == mSelectedItemIndex);
                itemidx++;
            }
        }

        /// <summary>
        /// Moves every item by the same amount so the selected item's X heads for the screen centre
        /// at 1500 px/s without overshooting. At timeStep 1/60 the step is 25 px, so an item at 630
        /// with the centre at 640 moves only the remaining 10 px.
        /// </summary>
        private void UpdateHorizontalPositioning(float timeStep)
        {
            float speed = 0;
            if (maBasicMenuItems[mSelectedItemIndex].mPosition.X < mScreenWidth / 2)
            {
                speed = 1500 * timeStep;
                if (maBasicMenuItems[mSelectedItemIndex].mPosition.X + speed > mScreenWidth / 2)
                {
                    speed = (mScreenWidth / 2) - maBasicMenuItems[mSelectedItemIndex].mPosition.X;
                }
            }
            else if (maBasicMenuItems[mSelectedItemIndex].mPosition.X > mScreenWidth / 2)
            {
                speed = -1500 * timeStep;
                if (maBasicMenuItems[mSelectedItemIndex].mPosition.X + speed < mScreenWidth / 2)
                {
                    speed = (mScreenWidth / 2) - maBasicMenuItems[mSelectedItemIndex].mPosition.X;
                }
            }

            foreach (BasicMenuItem item in maBasicMenuItems)
            {
                item.mPosition.X += speed;
            }
        }


        public void AddNewButton(VoidCallback callback, string title)
        {
            // The constructor's flag is true only for the first item added.
            MenuButton newButton = new MenuButton(this, title, maBasicMenuItems.Count() == 0, callback);
            AddItem(newButton);
        }

        public void AddNewOnOffItem(SetIntegerValue callback, string title)
        {
            MenuOnOffSelectItem newOption = new MenuOnOffSelectItem(this, title, maBasicMenuItems.Count() == 0, callback);
            AddItem(newOption);
        }

        public MenuNumberSelectItem AddNewNumberSelectItem(SetIntegerValue callback, string title)
        {
            MenuNumberSelectItem newSlot = new MenuNumberSelectItem(this, title, maBasicMenuItems.Count() == 0, callback);
            AddItem(newSlot);
            // Returns the new item so the caller keeps a reference to it.
            return newSlot;
        }

        public void DrawString(Vector2 lPos, string lString, Color lCol, float lrScale, eAlignment alignment, bool useShadow)
        {
            DrawStringStatic(mSpriteBatch, mFont, lPos, lString, lCol, lrScale, alignment, useShadow);
        }

        /// <summary>
        /// A null font or string draws nothing. The origin is half the measured size, so lPos marks
        /// the text centre. Right moves the origin X to the full width so lPos marks the right
        /// edge, and Left sets it to 0 so lPos marks the left edge.
        /// </summary>
        public static void DrawStringStatic(SpriteBatch spriteBatch, SpriteFont spriteFont, Vector2 lPos, string lString, Color lCol, float lrScale, eAlignment alignment, bool useShadow)
        {
            if (spriteFont == null)
            {
                return;
            }
            if (lString == null)
            {
                return;
            }

            Vector2 origin = spriteFont.MeasureString(lString) / 2;

            if (alignment == eAlignment.Right)
                origin.X *= 2;
            else if (alignment == eAlignment.Left)
                origin.X = 0;

            if (useShadow)
            {
                // The shadow is offset 2*scale px right and down, in black at half the text's
                // alpha.
                spriteBatch.DrawString(spriteFont, lString, lPos + new Vector2(lrScale * 2), new Color(0, 0, 0, lCol.A / 2), 0, origin, lrScale, SpriteEffects.None, 0.5f);
            }
            spriteBatch.DrawString(spriteFont, lString, lPos + new Vector2(0), lCol, 0, origin, lrScale, SpriteEffects.None, 0.5f);

        }
    }
}
