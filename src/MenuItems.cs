/*
 * Menu entries that enlarge their text while selected and react to pad input through the parent
 * menu's input controller. The menu calls Update each frame with the item's selection, then Draw.
 * A change of selection restarts a 0.1 second ramp of the text scale between 1.0 and 1.3. On a
 * selected item, A calls onItemPressed, and left or right moves an option index that the number
 * item turns into an integer for a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace XNACommon
{
	public class BasicMenuItem
	{
		public Vector2 mPosition;
		public bool mDisabled;
		public string mTitle;
		protected Menu mParentMenu;
		protected bool mSelected;
		protected float mFontScale;
		/// <summary>
		/// Counts Update calls since the last selection change or reset. While it is zero an A
		/// press is ignored, so the frame that selects an item cannot also activate it.
		/// </summary>
		private int mUpdatesSinceStateChange;

		// so these are just sort of hard coded really
		private float mTimeSinceStateChange;
		private float mFontScaleTime = 0.1f;
		private float mMaxFontScale = 1.3f;

		public BasicMenuItem(Menu parentMenu, string title, bool topItem)
		{
			mParentMenu = parentMenu;
			mTitle = title;
			mFontScale = 1.0f;
			resetScaleTime(topItem);
		}
		/// <summary>
		/// Starting the timer at the full ramp time makes the next Update treat the animation as
		/// finished, so the scale snaps to its end value.
		/// </summary>
		public void resetScaleTime(bool currentlySelected)
		{
			mUpdatesSinceStateChange = 0;
			mTimeSinceStateChange = mFontScaleTime;	//set to this to disable animation
			mSelected = currentlySelected;
		}
		public void setPosition(Vector2 position)
		{
			mPosition = position;
		}

		public virtual void Update(float timeStep, bool selected)
		{
			// reinit
			if (selected != mSelected)
			{
				// A change only restarts the timer here. The scale keeps its old value this frame
				// and starts ramping on the next call.
				mTimeSinceStateChange = 0.0f;
				mUpdatesSinceStateChange = 0;
			}
			else
			{
				mTimeSinceStateChange += timeStep;
				// Example with 0.05 second steps: one step after becoming selected, frac is 0.5
				// and the scale is 1.15. The next step clamps frac to 1 and gives 1.3. Deselection
				// runs the same ramp down to 1.0.
				float frac = mTimeSinceStateChange / mFontScaleTime;
				if (frac > 1.0f)
				{
					frac = 1.0f;
				}
				if (mSelected == true)
				{
					mFontScale = 1.0f + (mMaxFontScale - 1.0f) * frac;
				}
				else
				{
					mFontScale = mMaxFontScale - (mMaxFontScale - 1.0f) * frac;
				}
			}

			mSelected = selected;

			if ((mSelected == true) && (mUpdatesSinceStateChange > 0))
			{
				if (mParentMenu.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.BUTTON_A, (int)mParentMenu.mActivePadIndex))
				{
					onItemPressed();
				}
			}
			// this updates whether the state changed recently
			mUpdatesSinceStateChange++;
		}
		public virtual void onItemPressed()
		{

		}
		public virtual void Draw(float alphaFraction)
		{
			Color textColor = Color.Red;
			if (mSelected == false)
			{
				textColor = Color.White;
			}
			textColor.A = (byte)(255.0f * alphaFraction);
			if (mSelected == true)
			{
				mParentMenu.DrawString(mPosition, mTitle, textColor, mFontScale, mParentMenu.mItemAlignment, true);
			}
			else
			{
				mParentMenu.DrawString(mPosition, mTitle, textColor, mFontScale, mParentMenu.mItemAlignment, true);
			}
		}
	}

	public class MenuHorizontalSelectItem : BasicMenuItem
	{
		protected int mNumOptions;
		public int mCurrentOptionIndex;
		protected float mTimeSinceHorzontalStateChange;
		protected Menu.SetIntegerValue mIntegerValueCallback;
        public bool mWrapValues;

		public MenuHorizontalSelectItem(Menu parentMenu, string title, bool selected, Menu.SetIntegerValue callback)
			: base(parentMenu, title, selected)
		{
			mCurrentOptionIndex = 0;
			mTimeSinceHorzontalStateChange = 0.0f;
			mIntegerValueCallback = callback;
		}
        public virtual void onItemChange()
        {

        }
		public override void Update(float timeStep, bool selected)
		{
			// mSelected still holds last frame's state here, because base.Update sets it
			// afterwards, so only an item that was already selected reads left and right.
			int startIndex = mCurrentOptionIndex;
			if (mSelected == true)
			{
				UpdateSelectedOption();
				if (startIndex != mCurrentOptionIndex)
				{
					mTimeSinceHorzontalStateChange = 0.0f;
                    onItemChange();
				}
				else
				{
					mTimeSinceHorzontalStateChange += timeStep;
				}
			}
			base.Update(timeStep, selected);
		}
		private void UpdateSelectedOption()
		{
			if (mParentMenu.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_LEFT, (int)mParentMenu.mActivePadIndex))
			{
				mCurrentOptionIndex--;
			}
			else if (mParentMenu.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPAD_RIGHT, (int)mParentMenu.mActivePadIndex))
			{
				mCurrentOptionIndex++;
			}
			// Example with three options: right at index 2 gives 3, which becomes 0 when wrapping
			// or stays 2 otherwise. Left at 0 gives -1, which becomes 2 or 0. A clamp that leaves
			// the index unchanged raises no onItemChange.
			if (mCurrentOptionIndex >= mNumOptions)
			{
				mCurrentOptionIndex = (mWrapValues == true ? 0 : mNumOptions - 1);
			}
			if (mCurrentOptionIndex < 0)
			{
				mCurrentOptionIndex = (mWrapValues == true ? mNumOptions - 1 : 0);
			}
		}
	}

	public class MenuNumberSelectItem : MenuHorizontalSelectItem
	{
		private List<int> mValidChoices;
		public MenuNumberSelectItem(Menu parentMenu, string title, bool selected, Menu.SetIntegerValue callback)
			: base(parentMenu, title, selected, callback)
		{
			mValidChoices = new List<int>();
		}
		public void addChoices(int startIndex, int numItems)
		{
			// Appends startIndex through startIndex + numItems - 1, so addChoices(1, 4) adds 1, 2,
			// 3 and 4. Repeated calls extend the list and the option count.
			for (int i = startIndex; i < startIndex + numItems; i++)
			{
				mValidChoices.Add(i);
			}
			mNumOptions = mValidChoices.Count();
		}
		public override void onItemChange()
		{
			// Runs only when the index changes, so the callback never receives the initial value.
			if(mIntegerValueCallback != null)
            {
                mIntegerValueCallback(mValidChoices[mCurrentOptionIndex]);
            }
        }
		public override void Draw(float alphaFraction)
		{
			Color textColor = Color.White;
			if (mSelected == true)
			{
				textColor = Color.Red;
			}
			textColor.A = (byte)(255.0f * alphaFraction);
			// At least one choice must be added before the first Draw, since the list is indexed
			// by the current option.
			mParentMenu.DrawString(mPosition, mTitle + ": " + mValidChoices[mCurrentOptionIndex].ToString(), textColor, mFontScale, mParentMenu.mItemAlignment, true);
		}
	}
}
