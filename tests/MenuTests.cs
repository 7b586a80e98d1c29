/*
 * Drives Menu through injected key presses and records each callback's call as a string in
 * maCalls. Buttons, number, string and on/off items, back handling, fading and the InfoButton
 * timer are each checked by the exact order of recorded calls or by menu fields. Every Frame
 * presses keys and updates, then releases them and updates again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNACommon.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so maCalls starts empty, while all menus
        /// within one test share this controller.
        /// </summary>
        private XNAInputController mInput = new XNAInputController();
        private List<string> maCalls = new List<string>();

        private Menu NewMenu(bool lbHorizontal, int lnButtons)
        {
            TestGame lGame = TestGame.Shared;
            Menu lMenu = new Menu(new SpriteBatch(lGame.GraphicsDevice), mInput, lGame.GraphicsDevice, "Test", null, lbHorizontal, 1280, 720);
            for (int i = 0; i < lnButtons; i++)
            {
                // A fresh local in each loop pass lets each lambda capture its own title, not the
                // final counter.
                string lTitle = "Button" + i;
                lMenu.AddNewButton(() => maCalls.Add(lTitle), lTitle);
            }
            lMenu.enable(true);
            // One idle frame after enabling comes before any test's first key press.
            Frame(lMenu);
            return lMenu;
        }

        /// <summary>
        /// A key is held for a single update only and is released before the next Frame begins.
        /// </summary>
        private void Frame(Menu lMenu, params Keys[] laKeys)
        {
            TestGame.PressKeys(mInput, laKeys);
            lMenu.Update(1 / 60f);
            TestGame.PressKeys(mInput);
            lMenu.Update(1 / 60f);
        }

        [Fact]
        public void DownThenAChoosesTheSecondButton()
        {
            Menu lMenu = NewMenu(false, 3);
            Frame(lMenu, Keys.Down);
            Frame(lMenu, Keys.A);
            Assert.Equal(new[] { "Button1" }, maCalls);
        }

        [Fact]
        public void VerticalMenuWrapsAndHorizontalMenuStops()
        {
            Menu lMenu = NewMenu(false, 3);
            // Up from Button0 wraps to Button2; Down from Button2 then wraps to Button0.
            Frame(lMenu, Keys.Up);
            Frame(lMenu, Keys.A);
            Frame(lMenu, Keys.Down);
            Frame(lMenu, Keys.A);

            lMenu = NewMenu(true, 3);
            // The horizontal menu stays on Button0 at the left edge, and four Rights stop at
            // Button2.
            Frame(lMenu, Keys.Left);
            Frame(lMenu, Keys.A);
            for (int i = 0; i < 4; i++)
                Frame(lMenu, Keys.Right);
            Frame(lMenu, Keys.A);
            Assert.Equal(new[] { "Button2", "Button0", "Button0", "Button2" }, maCalls);
        }

        [Fact]
        public void BackRunsTheCallbackAndDisablesTheMenu()
        {
            Menu lMenu = NewMenu(false, 2);
            lMenu.mBackPressedCallback = () => maCalls.Add("Back");
            // Z acts as back; no button callback runs.
            Frame(lMenu, Keys.Z);
            Assert.Equal(new[] { "Back" }, maCalls);
            Assert.False(lMenu.mEnabled);
        }

        [Fact]
        public void LeftAndRightChangeValuesWrappingOnlyWhenAsked()
        {
            Menu lMenu = NewMenu(false, 0);
            MenuNumberSelectItem lNumber = lMenu.AddNewNumberSelectItem(lnValue => maCalls.Add("Number" + lnValue), "Number");
            lNumber.addChoices(1, 3);
            // Left at the lowest value 1 adds nothing; Right gives 2, and once wrapping is on, 3
            // and then 1.
            Frame(lMenu, Keys.Left);
            Frame(lMenu, Keys.Right);
            lNumber.mWrapValues = true;
            Frame(lMenu, Keys.Right);
            Frame(lMenu, Keys.Right);
            Assert.Equal(new[] { "Number2", "Number3", "Number1" }, maCalls);

            lMenu = NewMenu(false, 0);
            MenuStringSelectItem lString = new MenuStringSelectItem(lMenu, "String", true, lnValue => maCalls.Add("String" + lnValue));
            lString.addString("Off");
            lString.addString("On");
            lMenu.AddItem(lString);
            lMenu.AddNewOnOffItem(lnValue => maCalls.Add("OnOff" + lnValue), "OnOff");
            // The first Right moves the string item to index 1 ("On"); the second adds no call.
            // After Down, two Lefts on the on/off item add only "OnOff0".
            Frame(lMenu, Keys.Right);
            Frame(lMenu, Keys.Right);
            Frame(lMenu, Keys.Down);
            Frame(lMenu, Keys.Left);
            Frame(lMenu, Keys.Left);
            // maCalls is not cleared between the two menus, so the first three entries remain.
            Assert.Equal(new[] { "Number2", "Number3", "Number1", "String1", "OnOff0" }, maCalls);
        }

        [Fact]
        public void FadingButtonCallsBackOnceFaded()
        {
            Menu lMenu = NewMenu(false, 0);
            MenuButton lButton = new MenuButton(lMenu, "Fade", true, () => maCalls.Add("Faded"));
            lButton.mFadeBeforeCallback = true;
            lMenu.AddItem(lButton);
            Frame(lMenu);
            Frame(lMenu, Keys.A);
            Assert.Empty(maCalls);
            Assert.True(lMenu.mFadingToBlack);
            // 20 updates of 1/60 s, one third of a second, are enough for the fade to finish and
            // run the callback.
            for (int i = 0; i < 20; i++)
                lMenu.Update(1 / 60f);
            Assert.Equal(new[] { "Faded" }, maCalls);
        }

        [Fact]
        public void InfoButtonTimerStaysWithinItsRange()
        {
            // Null arguments suffice because only Update is used.
            InfoButton lInfo = new InfoButton(null, null, null, "Info", Microsoft.Xna.Framework.Vector2.Zero);
            lInfo.mActive = true;
            // While active, the timer grows by the elapsed time and is capped at mMaxActiveTime;
            // while inactive, it shrinks and stops at 0.
            lInfo.Update(0.15f);
            Assert.Equal(0.15f, lInfo.mActiveTimer, 3);
            lInfo.Update(0.15f);
            Assert.Equal(lInfo.mMaxActiveTime, lInfo.mActiveTimer);
            lInfo.mActive = false;
            lInfo.Update(0.1f);
            // 0.1 less than the cap leaves 0.1; the next 0.5 would go below zero and is held at 0.
            Assert.Equal(0.1f, lInfo.mActiveTimer, 3);
            lInfo.Update(0.5f);
            Assert.Equal(0, lInfo.mActiveTimer);
        }
    }
}
