using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace XNACommon
{

    /// <summary>
    /// The third type of menu item is an item that has lots of encoded string options such as players or dates.
    /// This type of item is called the MenuStringSelectItem
    /// </summary>
    public class MenuStringSelectItem : MenuHorizontalSelectItem
    {
        /// <summary>
        /// Option labels. A string's position in the list is the option index passed to the
        /// callback.
        /// </summary>
        List<string> mStrings;

        /// <summary>
        /// Constructor for a horizontal menu item.
        /// </summary>
        /// <param name="parentMenu"></param>
        /// <param name="title"></param>
        /// <param name="selected"></param>
        /// <param name="callback"></param>
        public MenuStringSelectItem(Menu parentMenu, string title, bool selected, Menu.SetIntegerValue callback) : base(parentMenu, title, selected, callback)
        {
            // Start on the first string once any are added.
            mCurrentOptionIndex = 0;
            mStrings = new List<string>();
            return;
        }

        public void addString(string newString)
        {
            mStrings.Add(newString);
            // Keep the inherited option count equal to the list length after each add.
            mNumOptions = mStrings.Count();
            return;
        }

        /// <summary>
        /// Draw the string. To draw a pretty box around a selected item you would need to add code
        /// for a nice sprite that could be stretch-drawn to this width and height.
        /// </summary>
        /// <param name="alphaFraction"></param>
        public override void Draw(float alphaFraction)
        {
            // Nothing is drawn until at least one string exists, which also avoids indexing an
            // empty list.
            if (mNumOptions == 0) return;

            Color lcColor = Color.White;
            if (mSelected)
                lcColor = Color.Red;
            // alphaFraction 0 to 1 maps to 0 to 255, so 0.5 gives 127.
            lcColor.A = (byte)(255.0f * alphaFraction);
            if (mCurrentOptionIndex == 0)
                mParentMenu.DrawString(mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], lcColor, mFontScale, mParentMenu.mItemAlignment, true);
            else
                mParentMenu.DrawString(mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], lcColor, mFontScale, mParentMenu.mItemAlignment, true);
            return;
        }

        /// <summary>
        /// Reports the chosen index, not the string. The callback is optional.
        /// </summary>
        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
                mIntegerValueCallback(mCurrentOptionIndex);
            return;
        }
    }
}
