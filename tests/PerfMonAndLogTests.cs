/*
 * Checks that PerfMon's timers must alternate start and stop for each name, throwing on a stop
 * without a start or a second start, and that XNALog.debug writes only its message line to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XNACommon.Tests
{
    public class PerfMonAndLogTests
    {
        [Fact]
        public void SubUpdateTimerMustRunToStopAndStopToStart()
        {
            PerfMon lPerfMon = new PerfMon(new SpriteBatch(TestGame.Shared.GraphicsDevice), 128, 1);
            lPerfMon.StartSubUpdate("Input", Color.Yellow);
            lPerfMon.StopSubUpdate("Input");
            Assert.Throws<Exception>(() => lPerfMon.StopSubUpdate("Input"));
            // A font with a 1 × 1 texture and no glyphs is enough for RenderStacked here.
            SpriteFont lFont = new SpriteFont(new Texture2D(TestGame.Shared.GraphicsDevice, 1, 1), new List<Rectangle>(), new List<Rectangle>(), new List<char>(), 1, 0, new List<Vector3>(), null);
            lPerfMon.RenderStacked(null, lFont);

            lPerfMon.StartSubUpdate("Input", Color.Yellow);
            Assert.Throws<Exception>(() => lPerfMon.StartSubUpdate("Input", Color.Yellow));
        }

        [Fact]
        public void DebugWritesToTheConsole()
        {
            TextWriter lOut = Console.Out;
            StringWriter lWriter = new StringWriter();
            // Console output is captured, then restored, so debug's text can be compared.
            Console.SetOut(lWriter);
            XNALog.Init();
            XNALog.debug("My Message");
            XNALog.debug();
            XNALog.Close();
            Console.SetOut(lOut);
            // The call without a message adds nothing to the output.
            Assert.Equal("My Message" + Environment.NewLine, lWriter.ToString());
        }
    }
}
