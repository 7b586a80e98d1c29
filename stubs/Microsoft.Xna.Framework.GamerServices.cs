// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox LIVE guide), which MonoGame does not have.
// Only the members that XNACommon calls: there is no guide overlay on the desktop, and the game is unpaid (trial).
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// The guide overlay is never shown on the desktop.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// The game's trial check: true (unpaid). Only a test sets it false.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;
    }
}
