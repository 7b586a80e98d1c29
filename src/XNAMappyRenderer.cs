/*
 * Draws tile map layers from an XNAMappyLoader using one tile sheet texture. Init needs an
 * initialised loader and builds an XNAUVCoord grid sized to the loader's tiles. Each render pass
 * works out which tile rows and columns can be on screen from the scroll offset, looks up each
 * tile index and draws the non-empty tiles from the sheet. RenderColor wraps its own SpriteBatch
 * Begin and End, while the scaled Render does not. RenderAll draws each enabled layer of the
 * eight.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;
using XNACommon;

namespace XNACommon
{
    public class XNAMappyRenderer
    {
        /// <summary>
        /// Holds one flag for each of the eight layers, all set true by Init; RenderAll skips
        /// layers whose flag is false.
        /// </summary>
        public bool[] mbRenderThisLayer;
        XNAMappyLoader mLoader;
        Texture2D mTexture;
        SpriteBatch mSpriteBatch;
        public XNAUVCoord mCoord;
        int mScreenHeight;
        int mScreenWidth;
        /// <summary>
        /// Zero, the constructor default, makes the render passes cover every map row; the width
        /// setter does the same for columns.
        /// </summary>
        public int ScreenHeight
        {
            set { mScreenHeight = value; }
        }

        public int ScreenWidth
        {
            set { mScreenWidth = value; }
        }

        public Texture2D GetMapTexture()
        {
            return mTexture;
        }

        /// <summary>
        /// mCoord keeps the grid computed in Init from the earlier texture's size.
        /// </summary>
        public void SetMapTexture(Texture2D lTexture)
        {
            mTexture = lTexture;
        }

        public XNAMappyRenderer()
        {
            mScreenHeight = 0;
            mScreenWidth = 0;
        }
        /// <summary>
        /// Drops the layer flags and grid, so Init must run again before any further rendering.
        /// </summary>
        public void Dispose()
        {
            mbRenderThisLayer = null;
            mCoord = null;
        }
        public void Init(XNAMappyLoader lLoader, SpriteBatch lSpriteBatch, Texture2D lTexture)
        {
            mSpriteBatch = lSpriteBatch;
            mbRenderThisLayer = new bool[8];
            mTexture = lTexture;
            if (lLoader.IsInitialised())
            {
                for (int lnLayer = 0; lnLayer < 8; lnLayer++)
                    mbRenderThisLayer[lnLayer] = true;
                mLoader = lLoader;
            }
            else
                throw new System.Exception("XNAMappyRenderer failed Init because XNAMappyLoader wasn't initialised!");

            // The grid is built after the loader check because it needs the loader's tile size.
            mCoord = new XNAUVCoord(mTexture.Width, mTexture.Height, mLoader.GetTileX(), mLoader.GetTileY());
        }
        public void Render(float lScrollX, float lScrollY, int lnLayer)
        {
            RenderColor(lScrollX, lScrollY, lnLayer, Color.White);
        }

        public void RenderColor(float lScrollX, float lScrollY, int lnLayer, Color lcColor)
        {
            mSpriteBatch.Begin(SpriteSortMode.Deferred,
                               BlendState.AlphaBlend);

            // The first tile is one before the tile under the scroll offset, clamped at 0:
            // scrolling 100 pixels with 32-pixel tiles gives 100 / 32 - 1 = 2.
            int lnStartY = System.Math.Max(0, (int)lScrollY / mLoader.GetTileY() - 1);
            int lnStartX = System.Math.Max(0, (int)lScrollX / mLoader.GetTileX() - 1);

            int lnEndY;
            // With a known screen size the pass spans the visible tiles plus three extra, capped
            // at the map size: a 1280-pixel width with 32-pixel tiles and start 2 ends before
            // column 2 + 40 + 3 = 45.
            if (mScreenHeight > 0)
                lnEndY = System.Math.Min(lnStartY + mScreenHeight / mLoader.GetTileY() + 3, mLoader.GetMapY());
            else
                lnEndY = mLoader.GetMapY();

            int lnEndX;
            if (mScreenWidth > 0)
                lnEndX = System.Math.Min((lnStartX + mScreenWidth / mLoader.GetTileX() + 3), mLoader.GetMapX());
            else
                lnEndX = mLoader.GetMapX();

            int lnTileX = mLoader.GetTileX();
            int lnTileY = mLoader.GetTileY();

            for (int y = lnStartY; y < lnEndY; y++)
            {
                for (int x = lnStartX; x < lnEndX; x++)
                {
                    int lnTile = mLoader.GetTileIndex(x, y, lnLayer);
                    // Index 0 marks an empty cell. Other indexes are one-based, so they are
                    // decremented to reach the sheet's zero-based cells.
                    if (lnTile != 0)
                    {
                        lnTile--;
                        Vector2 lPosition = new Vector2((x * lnTileX-lScrollX), (y * lnTileY-lScrollY));
                        // Tiles more than one tile outside a 1280 by 960 area are skipped.
                        if (lPosition.X < -lnTileX || lPosition.Y < -lnTileY || lPosition.X > 1280+lnTileX || lPosition.Y > 960+lnTileY)
                            continue;

                        mSpriteBatch.Draw(mTexture, lPosition, mCoord.GetSprite(lnTile), lcColor);
                    }
                }
            }
            mSpriteBatch.End();
            return;
        }

        /// <summary>
        /// Renders scaled in X on Y from 0,0 on the screen
        /// </summary>
        /// <param name="lScrollX"></param>
        /// <param name="lScrollY"></param>
        public void Render(float lScrollX, float lScrollY, int lnLayer, float lrXScale, float lrYScale)
        {
            // Calls no Begin or End, so the caller must have already begun the SpriteBatch. Tile
            // sizes are scaled and truncated to whole pixels, so 32 at scale 0.5 steps by 16. A
            // scale that gives a size under one pixel makes the divisor zero.
            int lnStartY = System.Math.Max(0, (int)lScrollY / (int)(mLoader.GetTileY()*lrYScale) - 1);
            int lnStartX = System.Math.Max(0, (int)lScrollX / (int)(mLoader.GetTileX()*lrXScale) - 1);

            int lnEndY;
            if (mScreenHeight > 0)
                lnEndY = System.Math.Min(lnStartY + mScreenHeight / (int)(mLoader.GetTileY()*lrYScale) + 3, mLoader.GetMapY());
            else
                lnEndY = mLoader.GetMapY();

            int lnEndX;
            if (mScreenWidth > 0)
                lnEndX = System.Math.Min((lnStartX + mScreenWidth / (int)(mLoader.GetTileX()*lrXScale) + 3), mLoader.GetMapX());
            else
                lnEndX = mLoader.GetMapX();

            int lnTileX = mLoader.GetTileX();
            int lnTileY = mLoader.GetTileY();

            for (int y = lnStartY; y < lnEndY; y++)
            {
                for (int x = lnStartX; x < lnEndX; x++)
                {
                    int lnTile = mLoader.GetTileIndex(x, y, lnLayer);
                    if (lnTile != 0)
                    {
                        lnTile--;
                        // Positions are scaled from the origin before scrolling, so the scroll
                        // offset is in scaled screen pixels.
                        Vector2 lPosition = new Vector2(x * lnTileX, y * lnTileY);
                        lPosition.X *= lrXScale;
                        lPosition.Y *= lrYScale;
                        lPosition.X -= lScrollX;
                        lPosition.Y -= lScrollY;

                        // Culling here uses a 1280 by 720 area widened by one scaled tile.
                        if (lPosition.X < -lnTileX*lrXScale || lPosition.Y < -lnTileY*lrYScale || lPosition.X > 1280 + lnTileX*lrXScale || lPosition.Y > 720 + lnTileY*lrYScale)
                            continue;

                        // Each tile is drawn with its own X and Y scale about its top-left corner.
                        mSpriteBatch.Draw(mTexture, lPosition, mCoord.GetSprite(lnTile), Color.White, 0f, Vector2.Zero, new Vector2(lrXScale, lrYScale), SpriteEffects.None, 0f);
                    }
                }
            }
        }

        public void RenderAll(int lScrollX, int lScrollY)
        {
            // Layers draw in order 0 to 7, each in its own Begin/End batch, so higher layers
            // appear over lower ones.
            for (int lnLayer = 0; lnLayer < 8; lnLayer++)
            {
                if (mbRenderThisLayer[lnLayer])
                    Render(lScrollX, lScrollY, lnLayer);
            }
        }
    }
}
