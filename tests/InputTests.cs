/*
 * Checks how XNAInputController turns keyboard state into pad buttons: a key counts as pressed on
 * its first frame and as held after that, and the keyboard maps onto pad 0 alone.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;
using Buttons = XNACommon.XNAInputController.XNAInputData.InputDataButtons;

namespace XNACommon.Tests
{
    public class InputTests
    {
        [Fact]
        public void KeyIsPressedOnItsFirstFrameThenHeldUntilReleased()
        {
            XNAInputController lInput = new XNAInputController();
            TestGame.PressKeys(lInput, Keys.A);
            Assert.True(lInput.wasButtonPressed(Buttons.BUTTON_A, 0));
            // The hold time after one frame is the baseline that the second frame has to pass.
            float lrFirst = lInput.getButtonHeldDuration(Buttons.BUTTON_A, 0);

            TestGame.PressKeys(lInput, Keys.A);
            Assert.False(lInput.wasButtonPressed(Buttons.BUTTON_A, 0));
            Assert.True(lInput.wasButtonHeld(Buttons.BUTTON_A, 0, lrFirst));
            Assert.True(lInput.getButtonHeldDuration(Buttons.BUTTON_A, 0) > lrFirst);

            TestGame.PressKeys(lInput);
            Assert.False(lInput.wasButtonPressed(Buttons.BUTTON_A, 0));
            Assert.False(lInput.wasButtonHeld(Buttons.BUTTON_A, 0, 0));
            // Releasing the key sets the hold time back to 0.
            Assert.Equal(0, lInput.getButtonHeldDuration(Buttons.BUTTON_A, 0));
        }

        [Fact]
        public void KeyboardMapsToPadZeroOnlyAndToNoneWhenUnmapped()
        {
            XNAInputController lInput = new XNAInputController();
            TestGame.PressKeys(lInput, Keys.Down);
            Assert.True(lInput.wasButtonPressed(Buttons.DPAD_DOWN, 0));
            Assert.False(lInput.wasButtonPressed(Buttons.DPAD_DOWN, 1));

            lInput = new XNAInputController();
            // With keyboard mapping off, keys reach no pad at all.
            lInput.mMapKeyboardToPad = false;
            TestGame.PressKeys(lInput, Keys.Down);
            Assert.False(lInput.wasButtonPressed(Buttons.DPAD_DOWN, 0));
            TestGame.PressKeys(lInput);
        }
    }
}
