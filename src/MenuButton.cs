using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace XNACommon
{
	/// <summary>
	/// Item that performs some set action
	/// </summary>
	public class MenuButton: BasicMenuItem
	{
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="parentMenu">parent menu</param>
		/// <param name="title">title</param>
		/// <param name="selected">selected</param>
		public MenuButton(Menu parentMenu, string title, bool selected, Menu.VoidCallback callback): base(parentMenu, title, selected)
		{
			mCallback = callback;
		}

		/// <summary>
		/// A null callback does nothing at all, and the menu is not disabled either. The fade uses
		/// the parent's current fade duration, and the callback runs at full black.
		/// </summary>
		public override void onItemPressed()
		{
			if (mCallback != null)
			{
				if (mDisableParentMenuOnSelect)
					mParentMenu.mEnabled = false;
				if (mFadeBeforeCallback)
					mParentMenu.FadeToBlack(mParentMenu.mFadeToBlackDuration, mCallback);
				else
					mCallback();
			}
		}

		Menu.VoidCallback mCallback; ///<callback
		public bool mFadeBeforeCallback = false;    ///< added with the fading kind of thing, don't do callback til after fading
		public bool mDisableParentMenuOnSelect = false;   ///< as it sounds, do you want to disable the parent once selected
	}
}
