using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace XNACommon
{
    #region "Open GL Level Loader - MAPPY" 
	public class XNAMappyLoader
	{
	    #region "Private Variables"
	    /// <summary>
		/// Binary read object - used to read the binary data.
		/// </summary>		
		private BinaryReader			mFileStream;
		
		/// <summary>
		/// Map data.
		/// </summary>
		private int[,,,]				maTile;
		
		/// <summary>
		/// Map size.
		/// </summary>
		private int				        mnMapX, mnMapY, mnTileX, mnTileY;
        
        /// <summary>
        /// Is the class initialised?
        /// </summary>
        private bool                    mbInitialised;
        #endregion

        #region "Getter/Setters"
        public int GetMapX() { return mnMapX; }
        public int GetMapY() { return mnMapY; }
        public int GetTileX() { return mnTileX; }
        public int GetTileY() { return mnTileY; }
        #endregion

        /// <summary>
		/// Constructor.
		/// </summary>
		public XNAMappyLoader()	
		{
		    mbInitialised = false;
		}

        public bool IsInitialised()
        {
            return mbInitialised;
        }
		/// <summary>
		/// Sets the map size and reports that level loading is not available yet.
		/// </summary>
		/// <param name="lLevelName">The name of the level (without suffix).</param>
		/// <param name="lnLayers">How many layers does the file have.</param>
		/// <param name="lnDataFields">How many data fields does each tile have.</param>
		public void Load(string lLevelName, int lnLayers, int lnDataFields)
		{	
		    System.Console.WriteLine("MappyLoading loading level [" + lLevelName + "]");
            mnMapX = 32;
            mnMapY = 32;
            mnTileX = 32;
            mnTileY = 32;
            throw new Exception("Please write me");
		}
		
        public static decimal ByteArrayToDecimal(byte[] src)
        {
            using (MemoryStream ms = new MemoryStream(src))
            using (BinaryReader reader = new BinaryReader(ms))
            {

                throw new Exception("WRite me");
            }
        }

		/// <summary>
		/// Sets the tile index.
		/// </summary>
		/// <param name="x">X on map grid.</param>
		/// <param name="y">Y on map grid.</param>
		/// <param name="lnValue">The value.</param>
		/// <param name="lnMapLevel">Map level.</param>
		public void SetTileIndex( int x, int y, int lnMapLevel, int lnValue)
		{
			maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex] = lnValue;
		}

		/// <summary>
		/// Gets the tile index.
		/// </summary>
		/// <returns>Tile index.</returns>
		/// <param name="x">X on map grid.</param>
		/// <param name="y">Y on map grid.</param>
		/// <param name="lnMapLevel">Map level.</param>
		public int GetTileIndex( int x, int y, int lnMapLevel)
		{
            if (x < 0)
            {
                return 0;
            }
            if (y < 0)
            {
                return 0;
            }
            if (x >= mnMapX)
            {
                return 0;
            }
            if (y >= mnMapY)
            {
                return 0;
            }
			return maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex];
		}

		/// <summary>
		/// Since 'No tiles' will report '0' to the GetTileIndex call, and since 0 is picked
		/// up as a blank tile ID in the level data, we lose the ability to differientate
		/// between a tile not existing, or a tile being #0.  Stupid.  It ballsup the collision.
		/// Therefore we're adding 1 to the tile value to sticking this in so the level map file will
		/// treat all keys using ID #1...n.	i.e. all tile #'s are added by 1 to create a #0 == no tile id.	
		/// </summary>
		/// <returns>The zero based tile index.</returns>
		/// <param name="x">X on map grid.</param>
		/// <param name="y">Y on map grid.</param>
		/// <param name="lnMapLevel">Map level</param>
		public int GetZeroBasedTileIndex( int x, int y, int lnMapLevel)
		{
            if (x < 0)
            {
                return 0;
            }
            if (y < 0)
            {
                return 0;
            }
            if (x >= mnMapX)
            {
                return 0;
            }
            if (y >= mnMapY)
            {
                return 0;
            }
			return maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex]-1;
		}

		/// <summary>
		/// Free resources.
		/// </summary>
		public void Dispose() 
		{
            maTile = null; 
		}
		private enum eFormatIndex
		{
			eTileIndex = 0
		}
	}
    #endregion
}
