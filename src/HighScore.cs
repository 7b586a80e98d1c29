/*
 * Plain data holders for a high-score table: a score with its player name, a pending entry pairing
 * a score with a table index, and a score list with an ascending-order flag.
 */
using System.Collections.Generic;

namespace XNACommon
{
    public class HighScore
    {
        public HighScore() { }

        public int Score;
        public string Name;
    }

    public class PendingHighScore
    {
        public PendingHighScore()
        {
            Score = new HighScore();
        }

        public HighScore Score;
        public int TableIndex;
    }

    public class HighScoreList
    {
        public HighScoreList()
        {
            mList = new List<HighScore>();
            mAscendingOrder = true;
        }

        public List<HighScore> mList;
        public bool mAscendingOrder;
    }
}
