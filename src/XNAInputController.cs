/*
 * Samples keyboard, mouse and four game pads once per frame and answers press and hold queries
 * against that snapshot. For each enabled pad, Update first copies the current values into a
 * last-frame copy. It then stores every button as the seconds it has been held, zero when up, and
 * every stick and trigger as a float. A press is therefore held now and zero last frame. Player 0
 * also takes the keyboard when mapping is on. Most queries report no input while the guide is
 * visible with gamer services enabled, or for an out-of-range player index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml.Serialization;

namespace XNACommon
{
	public class XNAInputController
	{
		/// <summary>
		/// Raw pad states from the last Update, public so other code can read a pad without calling
		/// GamePad again. Slots of ignored controllers keep their old state.
		/// </summary>
		public GamePadState[] mPadState;
		/// <summary>
		/// Per-player button durations and analog values for this and the previous Update.
		/// Comparing the two turns durations into press edges.
		/// </summary>
		private XNAInputData[] mPlayerInputDataThisFrame;
		private XNAInputData[] mPlayerInputDataLastFrame;
		private XNAPadRumble[] mPadRumble;
		/// <summary>
		/// Cleared by DontCareAboutThisController. Update then skips that slot entirely, so its
		/// inputs and rumble freeze at their last values.
		/// </summary>
		private bool[] mbUpdateThisController;
		private KeyboardState mKeyboardState;
		private KeyboardState mKeyboardStateLastFrame;
		public MouseState mMouseState;
		public MouseState mMouseStateLastFrame;
		/// <summary>
		/// When set, input queries check Guide.IsVisible and report no input while the guide
		/// overlay is open. When clear, the guide is not consulted.
		/// </summary>
		public bool mbGamerServicesEnabled;
        public bool mMapKeyboardToPad;

		public XNAInputController()
		{
			mPlayerInputDataThisFrame = new XNAInputData[4];
			mPlayerInputDataLastFrame = new XNAInputData[4];
			mPadRumble = new XNAPadRumble[4];
			mbUpdateThisController = new bool[4];
			mPadState = new GamePadState[4];

            mMapKeyboardToPad = true;

			for (int i=0; i<4; i++)
			{
				mPlayerInputDataThisFrame[i] = new XNAInputData();
				mPlayerInputDataLastFrame[i] = new XNAInputData();
				mPadRumble[i] = new XNAPadRumble(i);
				mbUpdateThisController[i] = true;
			}
		}

		public void DontCareAboutThisController(int lnControllerID)
		{
			mbUpdateThisController[lnControllerID] = false;
		}
        
        /// <summary>
        /// Zeros button and analog data for both frames of every player and leaves keyboard and
        /// mouse state untouched. A button still down after Reset reads as a fresh press: the next
        /// Update copies the zero into the last frame, then adds the time step to this frame.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < (int)XNAInputData.InputDataButtons.BUTTON_MAX; ++j)
                {
                    mPlayerInputDataLastFrame[i].mButtonsPressed[j] = 0f;
                    mPlayerInputDataThisFrame[i].mButtonsPressed[j] = 0f;
                }
                for (int j = 0; j < (int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; ++j)
                {
                    mPlayerInputDataLastFrame[i].mAnalogValues[j] = 0f;
                    mPlayerInputDataThisFrame[i].mAnalogValues[j] = 0f;
                }
            }
        }

		private void UpdateButton(float timeStep, int playerIndex, KeyboardState keyboard, GamePadState pad, Keys keyboardKey, Buttons padButton, XNAInputData.InputDataButtons inputButton)
		{
			// Keyboard keys feed only player 0, and only while mMapKeyboardToPad is set. The pad
			// button always counts. Example at 1/60 second steps: a button held for three updates
			// reads 0.05, so wasButtonHeld with 0.04 is true.
			if ((playerIndex == 0 && keyboard.IsKeyDown(keyboardKey) && mMapKeyboardToPad) || pad.IsButtonDown(padButton))
			{
				mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)inputButton] += timeStep;
			}
			else
			{
				mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)inputButton] = 0.0f;
			}

		}
		private void updateLastFrameValues(int playerIndex)
		{
			//save this frames values to last frame
			for (int j=0; j<(int)XNAInputData.InputDataButtons.BUTTON_MAX; j++)
			{
				mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[j] = mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[j];
			}

			for (int j=0; j<(int)XNAInputData.InputDataAnalogInputs.INPUT_MAX; j++)
			{
				mPlayerInputDataLastFrame[playerIndex].mAnalogValues[j] = mPlayerInputDataThisFrame[playerIndex].mAnalogValues[j];
			}
		}
		public bool HasMouseMoved()
		{
			return ((mMouseState.X != mMouseStateLastFrame.X) || (mMouseState.Y != mMouseStateLastFrame.Y));
		}
		public void Update(float timeStep)
		{
			KeyboardState keyboard = Keyboard.GetState();
			// The previous keyboard and mouse states are saved before being overwritten, so the
			// key and mouse edge queries compare the last two Update calls.
			mKeyboardStateLastFrame = mKeyboardState;
			mMouseStateLastFrame = mMouseState;
			mKeyboardState = keyboard;
			mMouseState = Mouse.GetState();
			for (int playerIndex=0; playerIndex<4; playerIndex++)
			{
				if (mbUpdateThisController[playerIndex])
				{
					// This must run before the buttons below overwrite this frame's values.
					// Otherwise the last-frame copy would already match and no press would be
					// detected.
					updateLastFrameValues(playerIndex);
					GamePadState padState = GamePad.GetState((PlayerIndex)playerIndex);
					
					//do it this way so we can grab the pad state from anywhere
					mPadState[playerIndex] = padState;

					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Left, Buttons.DPadLeft, XNAInputData.InputDataButtons.DPAD_LEFT);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Right, Buttons.DPadRight, XNAInputData.InputDataButtons.DPAD_RIGHT);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Up, Buttons.DPadUp, XNAInputData.InputDataButtons.DPAD_UP);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Down, Buttons.DPadDown, XNAInputData.InputDataButtons.DPAD_DOWN);

					// Keyboard equivalents: arrows for the pad, A and X directly, Z for B, S for
					// Y, Q and E for the bumpers, Escape for Start, F1 for Back, R and T for the
					// stick clicks.
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.A, Buttons.A, XNAInputData.InputDataButtons.BUTTON_A);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.X, Buttons.X, XNAInputData.InputDataButtons.BUTTON_X);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Z, Buttons.B, XNAInputData.InputDataButtons.BUTTON_B);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.S, Buttons.Y, XNAInputData.InputDataButtons.BUTTON_Y);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Q, Buttons.LeftShoulder, XNAInputData.InputDataButtons.BUMPER_LEFT);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.E, Buttons.RightShoulder, XNAInputData.InputDataButtons.BUMPER_RIGHT);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.Escape, Buttons.Start, XNAInputData.InputDataButtons.BUTTON_START);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.F1, Buttons.Back, XNAInputData.InputDataButtons.BUTTON_BACK);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.R, Buttons.LeftStick, XNAInputData.InputDataButtons.BUTTON_LEFT_STICK);
					UpdateButton(timeStep, playerIndex, keyboard, padState, Keys.T, Buttons.RightStick, XNAInputData.InputDataButtons.BUTTON_RIGHT_STICK);

					// Analog values come only from the pad, so keyboard mapping never moves them.
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_X] = padState.ThumbSticks.Left.X;
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_ANALOG_Y] = padState.ThumbSticks.Left.Y;
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_X] = padState.ThumbSticks.Right.X;
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_ANALOG_Y] = padState.ThumbSticks.Right.Y;
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.LEFT_TRIGGER] = padState.Triggers.Left;
					mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)XNAInputData.InputDataAnalogInputs.RIGHT_TRIGGER] = padState.Triggers.Right;
					// Rumble advances only for controllers that are still updated.
					mPadRumble[playerIndex].Update(timeStep);
				}
			}
		}

		public bool wasLeftMouseButtonPressed()
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			// Pressed means down in this Update and released in the previous one, so it is true
			// for a single Update per click.
			return ((mMouseState.LeftButton == ButtonState.Pressed) && (mMouseStateLastFrame.LeftButton == ButtonState.Released));
		}
		public bool wasLeftMouseButtonHeld()
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			return ((mMouseState.LeftButton == ButtonState.Pressed) && (mMouseStateLastFrame.LeftButton == ButtonState.Pressed));
		}
		public bool wasRightMouseButtonPressed()
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			return ((mMouseState.RightButton == ButtonState.Pressed) && (mMouseStateLastFrame.RightButton == ButtonState.Released));
		}
		public bool wasRightMouseButtonHeld()
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			return ((mMouseState.RightButton == ButtonState.Pressed) && (mMouseStateLastFrame.RightButton == ButtonState.Pressed));
		}
		public Vector2 getMousePos()
		{
			return new Vector2(mMouseState.X, mMouseState.Y);
		}
		public bool wasButtonPressed(XNAInputData.InputDataButtons button, int playerIndex)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return false;
			}
			// A press needs a nonzero duration now and exactly zero last frame. Released buttons
			// are set back to 0.0 rather than decremented, so the equality holds.
			return ((mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > 0.0f) &&
				(mPlayerInputDataLastFrame[playerIndex].mButtonsPressed[(int)button] == 0.0f));
		}
		public bool wasKeyboardButtonPressed(Keys key)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			return ((mKeyboardState.IsKeyDown(key)) && (!mKeyboardStateLastFrame.IsKeyDown(key)));
		}
		public bool wasKeyboardButtonHeld(Keys key)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			return ((mKeyboardState.IsKeyDown(key)) && (mKeyboardStateLastFrame.IsKeyDown(key)));
		}
		public bool wasButtonHeld(XNAInputData.InputDataButtons button, int playerIndex, float moreThanDuration)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return false;
			}
			// moreThanDuration is in seconds of continuous holding and is compared strictly.
			return (mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button] > moreThanDuration);
		}

		public bool isPadConnected(int playerIndex)
		{
			// Queries the pad directly rather than the cached mPadState, so it reflects the
			// connection at call time.
			return GamePad.GetState((PlayerIndex)playerIndex).IsConnected;
		}
		public float getButtonHeldDuration(XNAInputData.InputDataButtons button, int playerIndex)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return 0f;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return 0f;
			}
			return (mPlayerInputDataThisFrame[playerIndex].mButtonsPressed[(int)button]);
		}
		public float getAnalogValue(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return 0f;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return 0f;
			}
			return (mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput]);
		}
		public bool wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex, float requiredInputLevel)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return false;
			}
			//if we have a negative number, it means we want to know if the analog input has been pushed -ve
			if (requiredInputLevel < 0.0f)
			{
				// Example with -0.5: last frame -0.2 and now -0.8 counts as a press. Both
				// comparisons are strict, so a value exactly on the threshold never counts on
				// either side.
				return ((mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel) && 
					(mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel));
			}
			// Example with 0.5: last frame 0.3 and now 0.7 is a press, while 0.6 then 0.7 is not,
			// because the stick was already past the level.
			return ((mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel) && 
				(mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel));
		}
		public bool wasAnalogInputHeld(XNAInputData.InputDataAnalogInputs analogInput, int playerIndex, float requiredInputLevel)
		{
			if (mbGamerServicesEnabled == true)
			{
				if (Guide.IsVisible == true)
				{
					return false;
				}
			}
			if (!isPlayerIndexValid(playerIndex))
			{
				return false;
			}
			//if we have a negative number, it means we want to know if the analog input has been pushed -ve
			if (requiredInputLevel < 0.0f)
			{
				return ((mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel) && 
					(mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] < requiredInputLevel));
			}
			// Held needs both frames past the threshold, so it first becomes true one Update after
			// the matching press.
			return ((mPlayerInputDataThisFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel) && 
				(mPlayerInputDataLastFrame[playerIndex].mAnalogValues[(int)analogInput] > requiredInputLevel));
		}

		private bool isPlayerIndexValid(int index)
		{
			if (index < 0 || index >= 4)
			{
				return false;
			}
			return true;
		}

		public void RumblePad(int playerIndex, float time, float leftMotor, float rightMotor)
		{
			// Out-of-range indices are ignored silently.
			if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
			{
				mPadRumble[playerIndex].ShakePad(time, leftMotor, rightMotor);
			}
		}

		public void StopRumble(int playerIndex)
		{
			if (playerIndex >= 0 && playerIndex < mPadRumble.Count())
			{
				mPadRumble[playerIndex].Stop();
			}
		}

		/// <summary>
		/// Per-player storage. Both arrays are sized by the closing MAX entries, so a new button or
		/// axis must be added before BUTTON_MAX or INPUT_MAX.
		/// </summary>
		public class XNAInputData
		{
			public enum InputDataButtons
			{
				DPAD_LEFT,
				DPAD_RIGHT,
				DPAD_UP,
				DPAD_DOWN,
				BUTTON_A,
				BUTTON_X,
				BUTTON_B,
				BUTTON_Y,
				BUMPER_LEFT,
				BUMPER_RIGHT,
				BUTTON_START,
				BUTTON_BACK,
				BUTTON_LEFT_STICK,
				BUTTON_RIGHT_STICK,
				BUTTON_MAX
			};
			public enum InputDataAnalogInputs
			{
				LEFT_ANALOG_X,
				LEFT_ANALOG_Y,
				RIGHT_ANALOG_X,
				RIGHT_ANALOG_Y,
				LEFT_TRIGGER,
				RIGHT_TRIGGER,
				INPUT_MAX
			}
			
			/// <summary>
			/// Seconds each button has been held continuously, 0 while up.
			/// </summary>
			public float[] mButtonsPressed;
			public float[] mAnalogValues;		//these really do need to be floats - sorry.
			public XNAInputData()
			{
				mButtonsPressed = new float[(int)InputDataButtons.BUTTON_MAX];
				mAnalogValues = new float[(int)InputDataAnalogInputs.INPUT_MAX];
			}
		};
		/// <summary>
		/// Drives one pad's vibration. ShakePad sets strengths and a duration, and each Update
		/// scales them by the remaining fraction of that duration, then stops the motors once it
		/// runs out.
		/// </summary>
		public class XNAPadRumble
		{
			int mPlayerIndex;
			float mTime;
			float mRatio;
			float mCurrTime;
			float mLeftMotor;
			float mRightMotor;
			
			public XNAPadRumble(int playerIndex)
			{
				mPlayerIndex = playerIndex;
			}
			public void Stop()
			{
				GamePad.SetVibration((PlayerIndex)mPlayerIndex, 0.0f, 0.0f);
			}
			
			public void Update(float TimeElapsed)
			{
				mCurrTime -= TimeElapsed;
				// Example after ShakePad(1.0, 1.0, 0.5): 0.25 seconds later the ratio is 0.75,
				// giving motors of 0.75 and 0.375. Before any ShakePad both times are zero, so the
				// ratio is not finite, but the time check below then takes the Stop branch.
				mRatio = mCurrTime / mTime;
				
				if(mCurrTime <= 0.0f)
				{
					// Once time has run out, Stop sends zero vibration on every Update, not just
					// once.
					Stop();
				}
				else
				{
					GamePad.SetVibration((PlayerIndex)mPlayerIndex, mLeftMotor * mRatio, mRightMotor * mRatio);
				}
			}
			public void ShakePad(float Time, float LeftMotor, float RightMotor)
			{
				mLeftMotor = LeftMotor;
				mRightMotor = RightMotor;
				mCurrTime = mTime = Time;
			}
		};
	}
}
