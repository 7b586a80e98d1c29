/*
 * Checks HighScores through a TestGame: ordering in either direction, one best entry per name,
 * positions and the gap to the next one, saving and loading, network sync outside trial mode, and
 * stopping when the game exits. Scores reach a table through its background thread, so the helpers
 * wait or poll rather than read straight after AddHighScore. Most tables get a fresh Guid name, so
 * their files and sessions don't meet those of other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace XNACommon.Tests
{
    public class HighScoresTests : IDisposable
    {
        // each test's score threads end with its game, so that none of them joins another test's session
        private TestGame mGame = new TestGame();

        public void Dispose()
        {
            mGame.RaiseExiting();
        }

        private HighScores NewTable(params object[] laNamesAndScores)
        {
            // Two tables are made; the tests fill only table 0, so the second stays empty.
            HighScores lScores = new HighScores(mGame, "XNACommonTests" + Guid.NewGuid(), 2);
            Add(lScores, laNamesAndScores);
            return lScores;
        }

        private static void Add(HighScores lScores, params object[] laNamesAndScores)
        {
            for (int i = 0; i < laNamesAndScores.Length; i += 2)
            {
                int lnBefore = Names(lScores).Length;
                lScores.AddHighScore((string)laNamesAndScores[i], (int)laNamesAndScores[i + 1], 0);
                // the score thread takes one queued score at a time, so wait for it before adding the next
                TestGame.WaitFor(() => Names(lScores).Length != lnBefore, 500);
            }
        }

        private static string[] Names(HighScores lScores)
        {
            // Each entry is its name and score joined, such as "D400".
            return Enumerable.Range(0, lScores.getNumHighScores(0)).Select(i => lScores.getHighScore(i, 0).Name + lScores.getHighScore(i, 0).Score).ToArray();
        }

        [Fact]
        public void TableKeepsTheHighestFirstOrTheLowestFirst()
        {
            // The second C 300 adds nothing, so its wait in Add runs the full 500 ms and the false
            // result is ignored.
            HighScores lScores = NewTable("B", 200, "D", 400, "A", 100, "C", 300, "C", 300);
            Assert.Equal(new[] { "D400", "C300", "B200", "A100" }, Names(lScores));
            Assert.Equal(2, lScores.getNumTables());
            Assert.Equal(0, lScores.getNumHighScores(1));

            HighScores lReversed = new HighScores(mGame, "XNACommonTests", 1);
            // Set before any score goes in, so the table keeps the lowest score first.
            lReversed.reverseTableSortOrder(0, true);
            Add(lReversed, "A", 100, "D", 400, "B", 200, "C", 300);
            Assert.Equal(new[] { "A100", "B200", "C300", "D400" }, Names(lReversed));
        }

        [Fact]
        public void NameKeepsItsBestEntry()
        {
            HighScores lScores = NewTable("A", 100, "B", 200, "A", 300);
            Assert.Equal(new[] { "A300", "B200" }, Names(lScores));
            // A lower score for A changes no count that could be waited on, so a fixed sleep gives
            // the score thread time to handle it.
            lScores.AddHighScore("A", 50, 0);
            Thread.Sleep(200);
            Assert.Equal(new[] { "A300", "B200" }, Names(lScores));
        }

        [Fact]
        public void PositionsAndScoreToTheNextPosition()
        {
            // With 500, 400, 300, 300, 200: 600 would come first (0), 350 lands after 500 and 400
            // (2), and 100 falls below all five (5).
            HighScores lScores = NewTable("A", 500, "B", 400, "C", 300, "D", 300, "E", 200);
            Assert.Equal(0, lScores.GetGlobalPosition(600, 0));
            Assert.Equal(2, lScores.GetGlobalPosition(350, 0));
            Assert.Equal(5, lScores.GetGlobalPosition(100, 0));
            Assert.Equal(1, lScores.GetGlobalPosition("B", 0));
            Assert.Equal(-1, lScores.GetGlobalPosition("Nobody", 0));

            // The gap is to the next strictly higher score: 300 needs 100 to reach 400 despite the
            // other 300, 450 needs 50 to reach 500, and the top score, 500, needs 0.
            Assert.Equal(100, lScores.GetScoreUntilNextPosition(400, 0));
            Assert.Equal(100, lScores.GetScoreUntilNextPosition(300, 0));
            Assert.Equal(100, lScores.GetScoreUntilNextPosition(200, 0));
            Assert.Equal(50, lScores.GetScoreUntilNextPosition(450, 0));
            Assert.Equal(50, lScores.GetScoreUntilNextPosition(350, 0));
            Assert.Equal(0, lScores.GetScoreUntilNextPosition(500, 0));
        }

        [Fact]
        public void SavedTablesLoadBackAndAMissingFileIsReported()
        {
            string lName = "XNACommonTests" + Guid.NewGuid();
            HighScores lScores = new HighScores(mGame, lName, 1);
            lScores.mbSafeToAccessDisk = true;
            Add(lScores, "A", 100, "B", 200);
            ManualResetEvent lSaved = new ManualResetEvent(false);
            lScores.mPostSaveCallback = () => lSaved.Set();
            lScores.requestSave();
            Assert.True(lSaved.WaitOne(5000));

            // A second table with the same name loads the saved file and gets the entries back
            // highest first.
            HighScores lLoaded = new HighScores(mGame, lName, 1);
            lLoaded.mbSafeToAccessDisk = true;
            ManualResetEvent lLoadDone = new ManualResetEvent(false);
            lLoaded.mPostLoadCallback = () => lLoadDone.Set();
            lLoaded.requestLoad();
            Assert.True(lLoadDone.WaitOne(5000));
            Assert.Equal(new[] { "B200", "A100" }, Names(lLoaded));
            // Removes the folder named after the table under local application data, where its
            // container keeps the file.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), lName), true);

            // A fresh name has no file, so the load reports the missing file through mDebugString.
            HighScores lMissing = new HighScores(mGame, "XNACommonTests" + Guid.NewGuid(), 1);
            lMissing.mbSafeToAccessDisk = true;
            lMissing.requestLoad();
            Assert.True(TestGame.WaitFor(() => lMissing.mDebugString == "Load failed - high score file not found", 5000));
        }

        [Fact]
        public void ScoresSyncBetweenPlayersOnlyInTheFullGame()
        {
            HighScores lFirst = NewTable("Alice", 100);
            // Trial mode is on by default, so even after a wait no session has been started and
            // the status has not changed.
            Thread.Sleep(300);
            Assert.Equal("Status Unknown", lFirst.mDebugString);
            try
            {
                // Sync needs full-game mode; the finally resets this shared static flag so the
                // other tests stay in trial mode.
                Guide.IsTrialMode = false;
                Assert.True(TestGame.WaitFor(() => lFirst.mDebugString == "New network session created"));
                // The second table joins the first one's session, and both tables end up holding
                // both entries.
                HighScores lSecond = NewTable("Bob", 200);
                Assert.True(TestGame.WaitFor(() => Names(lFirst).Length == 2 && Names(lSecond).Length == 2));
                Assert.Equal(new[] { "Bob200", "Alice100" }, Names(lFirst));
                Assert.Equal(new[] { "Bob200", "Alice100" }, Names(lSecond));
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void ExitingTheGameStopsTheScoreThread()
        {
            HighScores lScores = new HighScores(mGame, "XNACommonTests", 1);
            // Exiting is raised before any score is added, so the thread has stopped and the later
            // score never reaches the table.
            mGame.RaiseExiting();
            Thread.Sleep(100);
            lScores.AddHighScore("A", 100, 0);
            Thread.Sleep(200);
            Assert.Equal(0, lScores.getNumHighScores(0));
        }
    }
}
