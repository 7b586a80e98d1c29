/*
 * Builds small Mappy FMP level files in the temp folder, loads them with XNAMappyLoader and checks
 * the map size, block size and the cell values of each layer, including lookups outside the map.
 * The same levels are drawn with XNAMappyRenderer into small render targets, and single pixels or
 * whole rows are compared with the expected colours. Each test writes a level with WriteLevel,
 * loads it, and deletes the file before it asserts anything. A last test reads back a decimal
 * written by BinaryWriter.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XNACommon.Tests
{
    public class MappyTests
    {
        /// <summary>
        /// Writes a 3 (or lnWidth) by 2 level of 4 by 4 pixel blocks, as Mappy saves it, with the given cells in BODY and LYR1.
        /// </summary>
        private static string WriteLevel(int lnMapType, bool lbLittleEndian, short[] laBody, short[] laLayer1, short lnWidth = 3)
        {
            // The chunks are collected in memory first, so that the FORM length can be written
            // ahead of them.
            MemoryStream lChunks = new MemoryStream();
            // The header's byte-order flag matches the order that Shorts writes in, so the little-
            // and big-endian variants describe the same level.
            byte[] laHeader = new byte[] { 1, 0, (byte)(lbLittleEndian ? 1 : 0), (byte)lnMapType }
                .Concat(Shorts(lbLittleEndian, lnWidth, 2, 0, 0, 4, 4, 32, 8, 99)).ToArray();
            // An ATHR chunk comes before the header, so the level also holds a chunk that is
            // neither the header nor a layer.
            Chunk(lChunks, "ATHR", new byte[] { 65, 0 });
            Chunk(lChunks, "MPHD", laHeader);
            // Both layers need width × 2 cells, in row order: 6 cells for the default width and 24
            // for width 12.
            Chunk(lChunks, "BODY", Shorts(lbLittleEndian, laBody));
            Chunk(lChunks, "LYR1", Shorts(lbLittleEndian, laLayer1));

            string lPath = Path.Combine(Path.GetTempPath(), "XNACommonLevel" + Guid.NewGuid());
            // The file gets ".FMP" appended, but the returned path has no extension; callers pass
            // that bare path to Load and delete path + ".FMP".
            using (BinaryWriter lFile = new BinaryWriter(File.Create(lPath + ".FMP")))
            {
                lFile.Write("FORM".ToCharArray());
                // The FORM size counts the chunk bytes plus 4 for the "FMAP" tag, and it is
                // big-endian whatever byte order the level uses.
                lFile.Write(BigEndian((int)lChunks.Length + 4));
                lFile.Write("FMAP".ToCharArray());
                lFile.Write(lChunks.ToArray());
            }
            return lPath;
        }

        /// <summary>
        /// Each chunk is a 4-byte ASCII id, then a big-endian 32-bit data length, then the data
        /// with no padding.
        /// </summary>
        private static void Chunk(MemoryStream lStream, string lId, byte[] laData)
        {
            lStream.Write(System.Text.Encoding.ASCII.GetBytes(lId));
            lStream.Write(BigEndian(laData.Length));
            lStream.Write(laData);
        }

        /// <summary>
        /// BitConverter gives the machine's byte order, so reversing it gives big-endian on a
        /// little-endian machine.
        /// </summary>
        private static byte[] BigEndian(int lnValue)
        {
            return BitConverter.GetBytes(lnValue).Reverse().ToArray();
        }

        private static byte[] Shorts(bool lbLittleEndian, params short[] laValues)
        {
            // For example, 3 becomes 03 00 when little-endian and 00 03 when reversed.
            return laValues.SelectMany(v => lbLittleEndian ? BitConverter.GetBytes(v) : BitConverter.GetBytes(v).Reverse()).ToArray();
        }

        /// <summary>
        /// Both map types are tested, each in both byte orders.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(1, false)]
        [InlineData(0, true)]
        [InlineData(0, false)]
        public void LoadsSizesAndTilesOfEachLayer(int lnMapType, bool lbLittleEndian)
        {
            // FMP 0.5 stores byte offsets into the block data (blockstrsize 8 here), FMP 1.0 block indices
            short lnScale = (short)(lnMapType == 0 ? 8 : 1);
            // For type 0 this gives 8, 16, 24, 0, 32, -5: zero and the negative cell are left
            // unscaled, yet the loader must still return 1, 2, 3, 0, 4, -5.
            short[] laBody = new short[] { 1, 2, 3, 0, 4, -5 }.Select(v => (short)(v > 0 ? v * lnScale : v)).ToArray();
            // Layer 1 holds 2 at cell (2,0) and 1 at cell (2,1), scaled the same way.
            short[] laLayer1 = new short[] { 0, 0, 2, 0, 0, 1 }.Select(v => (short)(v * lnScale)).ToArray();
            string lPath = WriteLevel(lnMapType, lbLittleEndian, laBody, laLayer1);

            XNAMappyLoader lLoader = new XNAMappyLoader();
            lLoader.Load(lPath, 2, 1);
            // The file is gone before the asserts, so every value must come from what Load kept.
            File.Delete(lPath + ".FMP");

            Assert.True(lLoader.IsInitialised());
            Assert.Equal(new[] { 3, 2, 4, 4 }, new[] { lLoader.GetMapX(), lLoader.GetMapY(), lLoader.GetTileX(), lLoader.GetTileY() });
            // Cell (x,y) is BODY entry y × 3 + x, so (2,1) is the sixth entry, -5.
            Assert.Equal(new[] { 1, 2, 3, 0, 4, -5 }, new[] { lLoader.GetTileIndex(0, 0, 0), lLoader.GetTileIndex(1, 0, 0), lLoader.GetTileIndex(2, 0, 0),
                                                           lLoader.GetTileIndex(0, 1, 0), lLoader.GetTileIndex(1, 1, 0), lLoader.GetTileIndex(2, 1, 0) });
            Assert.Equal(2, lLoader.GetTileIndex(2, 0, 1));
            Assert.Equal(1, lLoader.GetTileIndex(2, 1, 1));
            // The zero-based lookup is one less than GetTileIndex's 3 for the same cell.
            Assert.Equal(2, lLoader.GetZeroBasedTileIndex(2, 0, 0));
        }

        [Fact]
        public void OutsideTheMapIsEmptyAndAMissingLevelThrows()
        {
            string lPath = WriteLevel(1, true, new short[] { 1, 1, 1, 1, 1, 1 }, new short[6]);
            XNAMappyLoader lLoader = new XNAMappyLoader();
            lLoader.Load(lPath, 2, 1);
            File.Delete(lPath + ".FMP");
            // The level is 3 wide, so x -1 and x 3 both fall outside it and read as empty, 0.
            Assert.Equal(0, lLoader.GetTileIndex(-1, 0, 0));
            Assert.Equal(0, lLoader.GetTileIndex(3, 0, 0));
            // Rows 2 and -1 lie outside the 2-row level and give -1, which is an empty 0 less one.
            Assert.Equal(-1, lLoader.GetZeroBasedTileIndex(0, 2, 0));
            Assert.Equal(-1, lLoader.GetZeroBasedTileIndex(0, -1, 0));

            // The level file was deleted above, so loading the same path again must throw.
            Assert.Throws<FileNotFoundException>(() => new XNAMappyLoader().Load(lPath, 2, 1));
        }

        [Fact]
        public void RendererDrawsEachCellsTileAtItsScrolledPlace()
        {
            GraphicsDevice lDevice = TestGame.Shared.GraphicsDevice;
            SpriteBatch lSpriteBatch = new SpriteBatch(lDevice);
            // Assert.Throws matches the exact type, so Init with a null sheet must throw a plain
            // Exception.
            Assert.Throws<Exception>(() => new XNAMappyRenderer().Init(new XNAMappyLoader(), lSpriteBatch, null));

            // the sheet holds two 4 by 4 blocks: red, then green
            Texture2D lSheet = new Texture2D(lDevice, 8, 4);
            // Pixel i sits in column i % 8, so columns 0–3 (block 1) are red and columns 4–7
            // (block 2) are lime.
            lSheet.SetData(Enumerable.Range(0, 32).Select(i => i % 8 < 4 ? Color.Red : Color.Lime).ToArray());
            // Only cell (0,0), holding block 1, and cell (2,0), holding block 2, are filled.
            string lPath = WriteLevel(1, true, new short[] { 1, 0, 2, 0, 0, 0 }, new short[6]);
            XNAMappyLoader lLoader = new XNAMappyLoader();
            lLoader.Load(lPath, 2, 1);
            File.Delete(lPath + ".FMP");
            XNAMappyRenderer lRenderer = new XNAMappyRenderer();
            lRenderer.Init(lLoader, lSpriteBatch, lSheet);

            // 12 × 8 pixels is exactly 3 × 2 cells of 4 pixels each.
            RenderTarget2D lTarget = new RenderTarget2D(lDevice, 12, 8);
            lDevice.SetRenderTarget(lTarget);
            lDevice.Clear(Color.Black);
            // The first argument is 2 in both calls, matching the 2-pixel shift to the left in the
            // pixels below; cell 2 at x 8 lands at 6. A white tint leaves the sheet's colours as
            // they are.
            lRenderer.RenderColor(2, 0, 0, Color.White);
            // every layer of the two that the level has, the rest left empty
            lRenderer.RenderAll(2, 0);
            lDevice.SetRenderTarget(null);
            Color[] laPixels = new Color[12 * 8];
            lTarget.GetData(laPixels);

            // cell (0,0) red at x -2..1, cell (1,0) empty, cell (2,0) green at x 6..9
            Assert.Equal(Color.Red, laPixels[0]);
            // x 1 is the last red column left after the shift; x 2–5 are the empty cell (1,0).
            Assert.Equal(Color.Red, laPixels[1]);
            Assert.Equal(Color.Black, laPixels[2]);
            Assert.Equal(Color.Black, laPixels[5]);
            Assert.Equal(Color.Lime, laPixels[6]);
            Assert.Equal(Color.Lime, laPixels[9]);
            // x 10 is past the shifted map's right edge at 9.
            Assert.Equal(Color.Black, laPixels[10]);
            // Index 12 × 4 is the start of pixel row 4, in cell (0,1), which is empty.
            Assert.Equal(Color.Black, laPixels[12 * 4]);
        }

        [Fact]
        public void ScaledRendererSizesItsTilesAndFillsTheScreen()
        {
            GraphicsDevice lDevice = TestGame.Shared.GraphicsDevice;
            SpriteBatch lSpriteBatch = new SpriteBatch(lDevice);
            Texture2D lSheet = new Texture2D(lDevice, 4, 4);
            lSheet.SetData(Enumerable.Repeat(Color.Red, 16).ToArray());
            // 24 cells of block 1 with width 12 give a 12 × 2 level, 48 × 8 pixels at scale 1.
            string lPath = WriteLevel(1, true, Enumerable.Repeat((short)1, 24).ToArray(), new short[24], 12);
            XNAMappyLoader lLoader = new XNAMappyLoader();
            lLoader.Load(lPath, 2, 1);
            File.Delete(lPath + ".FMP");
            XNAMappyRenderer lRenderer = new XNAMappyRenderer();
            lRenderer.Init(lLoader, lSpriteBatch, lSheet);
            // The screen width is set to the 24-pixel target width.
            lRenderer.ScreenWidth = 24;

            RenderTarget2D lTarget = new RenderTarget2D(lDevice, 24, 8);
            Color[] laPixels = new Color[24 * 8];
            foreach (float lrScale in new[] { 0.5f, 2f })
            {
                lDevice.SetRenderTarget(lTarget);
                lDevice.Clear(Color.Black);
                // Point sampling keeps the scaled red tiles pure red; here Render is called
                // between the caller's own Begin and End.
                lSpriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
                lRenderer.Render(0, 0, 0, lrScale, lrScale);
                lSpriteBatch.End();
                lDevice.SetRenderTarget(null);
                lTarget.GetData(laPixels);
                // half size: twelve 2 by 2 tiles fill the top four rows; double size: three 8 by 8 tiles fill it all
                int lnFilled = lrScale < 1 ? 24 * 4 : 24 * 8;
                // Pixels are read in row order, so the first lnFilled entries are the top rows.
                Assert.All(laPixels.Take(lnFilled), c => Assert.Equal(Color.Red, c));
                Assert.All(laPixels.Skip(lnFilled), c => Assert.Equal(Color.Black, c));
            }
        }

        [Fact]
        public void ByteArrayToDecimalReadsTheDecimalBack()
        {
            MemoryStream lStream = new MemoryStream();
            // BinaryWriter stores a decimal as its 16 bytes: the low, middle and high ints, then
            // the flags.
            new BinaryWriter(lStream).Write(-1234.5678m);
            Assert.Equal(-1234.5678m, XNAMappyLoader.ByteArrayToDecimal(lStream.ToArray()));
        }
    }
}
