/*
 * Static helpers that send debug text to the console; Init only records that it has run once, and
 * Close flushes console output so buffered messages are written out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace XNACommon
{
    /// <summary>
    /// Simple logging class.
    /// Use XNALog.debug("My Message") to post a message to any debug systems.
    /// </summary>
    public class XNALog
    {
        static bool inited = false;

        public static void Init()
        {
            Init("IxmeNia");
        }

        public static void Init(string title)
        {
            if (inited)
            {
                return;
            }
            inited = true;
        }

        public static void debug()
        {
            System.Console.WriteLine();
        }

        /// <summary>
        /// Writes without a newline, so callers add their own line break, as the high score status
        /// messages do with "\n".
        /// </summary>
        public static void debug(string output)
        {
            System.Console.Write(output);
        }

        public static void Close()
        {
            System.Console.Out.Flush();
        }
    }
}
