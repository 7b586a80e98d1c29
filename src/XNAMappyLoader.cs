using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Buffers.Binary;

namespace XNACommon
{
    #region "Open GL Level Loader - MAPPY" 
	/// <summary>
	/// Reads a Mappy .FMP file into maTile[x, y, layer, field]. Only field 0, the tile index, is
	/// filled.
	/// </summary>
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
		/// Loads a Mappy .FMP level: its size, block size and the tile index of each cell in each layer.
		/// </summary>
		/// <param name="lLevelName">The name of the level (without suffix).</param>
		/// <param name="lnLayers">How many layers does the file have.</param>
		/// <param name="lnDataFields">How many data fields does each tile have.</param>
		public void Load(string lLevelName, int lnLayers, int lnDataFields)
		{	
		    System.Console.WriteLine("MappyLoading loading level [" + lLevelName + "]");
            // ".FMP" is appended to the name. mFileStream is disposed when Load returns, so
            // ReadShort works only during Load.
            mFileStream = new BinaryReader(File.OpenRead(lLevelName + ".FMP"));
            // closes the file however the load ends, also when a truncated file throws
            using BinaryReader lFile = mFileStream;
            bool lbLittleEndian = true;
            int lnMapType = 1;
            int lnBlockStrSize = 1;

            // "FORM", the length of the rest, "FMAP", then chunks of id, length and data
            mFileStream.ReadBytes(4);
            // The big-endian FORM length counts the bytes after the length field. Adding the 8
            // bytes of "FORM" and the length gives the end position; a length of 1000 ends at
            // 1008.
            long lnEnd = BinaryPrimitives.ReadInt32BigEndian(mFileStream.ReadBytes(4)) + 8;
            mFileStream.ReadBytes(4);
            while (mFileStream.BaseStream.Position < lnEnd)
            {
                string lChunk = System.Text.Encoding.ASCII.GetString(mFileStream.ReadBytes(4));
                int lnLength = BinaryPrimitives.ReadInt32BigEndian(mFileStream.ReadBytes(4));
                // Computed before the body is read, so the Seek below skips any bytes a chunk
                // handler leaves unread.
                long lnNextChunk = mFileStream.BaseStream.Position + lnLength;
                if (lChunk == "MPHD")
                {
                    mFileStream.ReadBytes(2);
                    // A flag byte of 1 selects little-endian for the rest of the map; any other
                    // value selects big-endian.
                    lbLittleEndian = mFileStream.ReadByte() == 1;
                    lnMapType = mFileStream.ReadByte();
                    mnMapX = ReadShort(lbLittleEndian);
                    mnMapY = ReadShort(lbLittleEndian);
                    mFileStream.ReadBytes(4);
                    mnTileX = ReadShort(lbLittleEndian);
                    mnTileY = ReadShort(lbLittleEndian);
                    ReadShort(lbLittleEndian);
                    lnBlockStrSize = ReadShort(lbLittleEndian);
                    // Allocated here, so MPHD must come before any BODY or LYR chunk, or
                    // SetTileIndex meets a null array. A second MPHD replaces the data.
                    maTile = new int[mnMapX, mnMapY, lnLayers, lnDataFields];
                }
                else if (lChunk == "BODY" || lChunk.StartsWith("LYR"))
                {
                    // Only one digit is read, so "LYR7" is layer 7. Layers at or above lnLayers
                    // are skipped by the loop condition.
                    int lnLayer = lChunk == "BODY" ? 0 : lChunk[3] - '0';
                    for (int y = 0; y < mnMapY && lnLayer < lnLayers; y++)
                    {
                        for (int x = 0; x < mnMapX; x++)
                        {
                            int lnValue = ReadShort(lbLittleEndian);
                            // FMP 0.5 holds byte offsets into the block data; animation references are negative
                            if (lnMapType == 0 && lnValue >= 0)
                                lnValue /= lnBlockStrSize;
                            SetTileIndex(x, y, lnLayer, lnValue);
                        }
                    }
                }
                mFileStream.BaseStream.Seek(lnNextChunk, SeekOrigin.Begin);
            }
            mbInitialised = true;
		}

        /// <summary>
        /// Signed, so stored values above 32767 come out negative.
        /// </summary>
        private int ReadShort(bool lbLittleEndian)
        {
            byte[] laBytes = mFileStream.ReadBytes(2);
            return lbLittleEndian ? BinaryPrimitives.ReadInt16LittleEndian(laBytes) : BinaryPrimitives.ReadInt16BigEndian(laBytes);
        }
		
        /// <summary>
        /// BinaryReader.ReadDecimal reads 16 bytes, so src must hold at least 16. Fewer throws
        /// EndOfStreamException.
        /// </summary>
        public static decimal ByteArrayToDecimal(byte[] src)
        {
            using (MemoryStream ms = new MemoryStream(src))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                return reader.ReadDecimal();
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
            // A layer beyond the array returns 0, the same as an empty cell. lnMapLevel must not
            // be negative.
            if (lnMapLevel >= maTile.GetLength(2))
            {
                return 0;
            }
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
			// Callers treat 0 as no tile.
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
            // Off-map cells return -1, and so does a stored 0. The layer is not range-checked
            // here.
            if (x < 0)
            {
                return -1;
            }
            if (y < 0)
            {
                return -1;
            }
            if (x >= mnMapX)
            {
                return -1;
            }
            if (y >= mnMapY)
            {
                return -1;
            }
			return maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex]-1;
		}

		/// <summary>
		/// Free resources.
		/// </summary>
		public void Dispose() 
		{
            // Afterwards every Get and Set call throws.
            maTile = null; 
		}
		private enum eFormatIndex
		{
			eTileIndex = 0
		}
	}
    #endregion
}
