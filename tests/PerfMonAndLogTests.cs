using System;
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

            lPerfMon.StartSubUpdate("Input", Color.Yellow);
            Assert.Throws<Exception>(() => lPerfMon.StartSubUpdate("Input", Color.Yellow));
        }

        [Fact]
        public void DebugWritesToTheConsole()
        {
            TextWriter lOut = Console.Out;
            StringWriter lWriter = new StringWriter();
            Console.SetOut(lWriter);
            XNALog.Init();
            XNALog.debug("My Message");
            XNALog.debug();
            XNALog.Close();
            Console.SetOut(lOut);
            Assert.Equal("My Message" + Environment.NewLine, lWriter.ToString());
        }
    }
}
