using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNACommon;
using Xunit;

// one test thread: the OpenGL context of the shared GraphicsDevice belongs to the thread that made it
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace XNACommon.Tests
{
    /// <summary>
    /// A MonoGame Game with its GraphicsDevice, as a game hands it to the library, and the keys pressed through MonoGame's Keyboard.
    /// </summary>
    public class TestGame : Game
    {
        /// <summary>
        /// One game and device are made lazily and serve every test.
        /// </summary>
        private static TestGame mShared;

        public GraphicsDeviceManager mGraphics;

        public TestGame()
        {
            mGraphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        public static TestGame Shared
        {
            get
            {
                // The single test thread set by the assembly attribute is what lets this unlocked
                // check stand.
                if (mShared == null)
                {
                    mShared = new TestGame();
                    ((IGraphicsDeviceManager)mShared.mGraphics).CreateDevice();
                }
                return mShared;
            }
        }

        public void RaiseExiting()
        {
            // Calls OnExiting directly, so Exiting handlers run without a game loop.
            OnExiting(this, new ExitingEventArgs());
        }

        public static void PressKeys(XNAInputController lInput, params Keys[] laKeys)
        {
            // SetKeys is non-public in MonoGame's Keyboard, hence the reflection. With no keys
            // given, every key is released.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(laKeys) });
            lInput.Update(1 / 60f);
        }

        public static bool WaitFor(Func<bool> lCondition, int lnMilliseconds = 10000)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            while (!lCondition() && lWatch.ElapsedMilliseconds < lnMilliseconds)
                Thread.Sleep(20);
            // Checks once more, so a condition met right at the timeout still counts.
            return lCondition();
        }
    }
}
