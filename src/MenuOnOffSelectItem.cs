/*
 * Presents a two-option horizontal select item as an On/Off toggle: the constructor fixes two
 * options starting at index 1, which Draw shows as Off, while index 0 shows as On; onItemChange
 * passes the current index to the integer callback when one is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
namespace XNACommon
{
	/// <summary>
	/// On/Off toggle
	/// </summary>
	public class MenuOnOffSelectItem : MenuHorizontalSelectItem
	{
		public MenuOnOffSelectItem(Menu parentMenu, string title, bool selected, Menu.SetIntegerValue callback) : base(parentMenu, title, selected, callback) { mNumOptions = 2; mCurrentOptionIndex = 1; }
		
		public override void Draw(float alphaFraction) 
		{
			Color color = Color.White;
			if (mSelected)
			{
				color = Color.Red;
			}
			color.A = (byte)(255*alphaFraction);
			if (mCurrentOptionIndex == 0)
			{
				mParentMenu.DrawString(mPosition, mTitle + ": On", color, mFontScale,  mParentMenu.mItemAlignment, true);
			}
			else
			{
				mParentMenu.DrawString(mPosition, mTitle + ": Off", color, mFontScale,  mParentMenu.mItemAlignment, true);
			}
		}

		public override void onItemChange()
		{
			if (mIntegerValueCallback != null)
				mIntegerValueCallback(mCurrentOptionIndex);
		}
	}
}
