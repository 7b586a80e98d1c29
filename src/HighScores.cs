using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace XNACommon
{
    /// <summary>
    /// Provides a system for storing highscores, and syncing them with other players over a network session.
    /// It even has callbacks.
    /// </summary>
    public class HighScores 
    {
        private delegate void OperationCompleteCallback();

        /// <summary>
        /// Delegate for high score save or load callbacks.
        /// </summary>
        public delegate void HighScoreVoidCallback();
        /// <summary>
        /// False until the game sets it. Save and load requests wait on the score thread until
        /// then.
        /// </summary>
        public bool mbSafeToAccessDisk;

        private string mUniqueGameName;
        private List<HighScoreList> mLocalScoreLists;
        /// <summary>
        /// Scores queued by AddHighScore. This list is guarded by mMutex and drained into the
        /// tables by the score thread.
        /// </summary>
        private List<PendingHighScore> mPendingScores;
        /// <summary>
        /// Set to null when the game exits, which ends the score thread's loop.
        /// </summary>
        private Thread mScoreUpdateThread;
        private bool mHighEndian;
        /// <summary>
        /// Held in a field so the timer stays referenced. It sets mSendMoreData once a second,
        /// which limits sending to one score per second.
        /// </summary>
        private Timer mTimer;

        //Multiplayer
        private PacketWriter mPacketWriter;
        private PacketReader mPacketReader;
        private IAsyncResult mAsyncResult;
        private IAsyncResult mSessionSearchResult = null;
        private object mSessionSearchObject = null;
        private IAsyncResult mSessionJoinResult = null;
        private object mSessionJoinObject = null;
        private IAsyncResult mSessionCreateResult = null;
        private object mSessionCreateObject = null;
        private NetworkSession mNetworkSession;
        private NetworkSessionType mSessionType = NetworkSessionType.PlayerMatch;
        /// <summary>
        /// Send cursor: the entry and table of the next score to send, cycling through every table.
        /// </summary>
        private int mCurrentScoreSendIndex = 0;
        private int mCurrentScoreTableIndex = 0;
        private int mUpdates = 0;
        /// <summary>
        /// Counts finds. Ten finds in a row with no session lead to creating one.
        /// </summary>
        private int mNumSearchAttempts = 0;

        /// <summary>
        /// Callback to be called when the save has finished.
        /// </summary>
        public HighScoreVoidCallback mPostSaveCallback;

        /// <summary>
        /// Callback to be called when the load is completed.
        /// </summary>
        public HighScoreVoidCallback mPostLoadCallback ;

        /// <summary>
        /// Indicates whether saving has been requested.
        /// </summary>
        public bool mSaveRequested ;

        /// <summary>
        /// Indicates whether loading has been requested;
        /// </summary>
        public bool mLoadRequested ;

        /// <summary>
        /// The player who started the game. This is used to determine where the
        /// high scores are saved.
        /// </summary>
        public PlayerIndex mActivePlayerIndex;
 
        /// <summary>
        /// The device chosen by the player.
        /// </summary>
        public StorageDevice mDevice;

        /// <summary>
        /// Whether to disable the networking support (e.g. for non signed in users i.e. on WP8).
        /// </summary>
        public bool mNetworkSessionDisabled ;

        /// <summary>
        /// Used for inspecting what the high scores are doing, for debug output.
        /// </summary>
        public string mDebugString = "Status Unknown";

        /// <summary>
        /// Infrastructure required for high score syncing.
        /// </summary>
        private  NetworkGamer mIncomingSender;
        /// <summary>
        /// Fields of the last received packet, read in the order they are sent: name, score, table.
        /// </summary>
        private int mIncomingScore;
        private int mIncomingTable;
        private bool mSendMoreData;
        private string mIncomingName;
        /// <summary>
        /// Guards mPendingScores and any change or replacement of mLocalScoreLists.
        /// </summary>
        private Object mMutex = new Object();


        /// <summary>
        /// Debug settings. Because why not?
        /// </summary>
        public bool HighEndian
        {
            get { return mHighEndian; }
            set { mHighEndian = value; }
        }
        /// <summary>
        /// Timer callback
        /// </summary>
        /// <param name="state"></param>
        void AllowDataSend(Object state)
        {
            // Runs on a timer thread. The score thread clears the flag after each score it sends.
            mSendMoreData = true;
        }


        /// <summary>
        /// Constructs a new high score manager.
        /// </summary>
        /// <param name="game">A reference to the Game class.</param>
        /// <param name="lUniqueGameName">The unique name of the storage container the high scores are saved in.</param>
        /// <param name="numTables">The number of high score tables.</param>
        public HighScores(Game game, string lUniqueGameName,int numTables)
        {
            mSessionSearchObject = null;
            mSessionJoinObject = null;
            mSessionCreateObject = null;
            // The first tick comes at once and then every 1000 ms.
            mTimer = new Timer(new TimerCallback(AllowDataSend), null, 0, 1000);
            mSendMoreData = false;
            mbSafeToAccessDisk = false;


            mUniqueGameName = lUniqueGameName;
            mLocalScoreLists = new List<HighScoreList>();
            mPendingScores = new List<PendingHighScore>();
            mActivePlayerIndex = PlayerIndex.One;
            mNetworkSessionDisabled = false;
            // One list per table. Table indices passed in must be below numTables, since the score
            // thread indexes the lists without a check.
            for (int i = 0; i < numTables; i++)
            {
                mLocalScoreLists.Add(new HighScoreList());
            }

            mHighEndian = true;
            mCurrentScoreSendIndex = 0;
            mPacketWriter =  new PacketWriter();
            mPacketReader = new PacketReader();

            // The field is assigned before Start because the thread body reads it straight away.
            mScoreUpdateThread = new Thread(new ThreadStart(Update));
            // A background thread does not keep the process alive after the game ends.
            mScoreUpdateThread.IsBackground = true;
            mScoreUpdateThread.Start();

            // start with all callbacks set to null.
            // callbacks are optional, can be used to implement loading/saving indicators in game.
            mPostSaveCallback = null;
            mPostLoadCallback = null;

            // Register an event handler to terminate thread when game exits.
            game.Exiting += (o, e) => 
            {
                // The loop sees this at its next check, after up to one more 30 ms sleep and pass.
                mScoreUpdateThread = null;
            };
        }
        /// <summary>
        /// Requests highscore disk save. 
        /// </summary>
        public void requestSave()
        {
            // Save and load exclude each other. A save asked for while a load is pending is
            // dropped, not queued.
            if (!mLoadRequested)
                mSaveRequested = true;
        }
        /// <summary>
        /// Requests highscore disk load.
        /// </summary>
        public void requestLoad()
        {
            // Likewise, a load asked for while a save is pending is dropped.
            if (!mSaveRequested)
                mLoadRequested = true;
        }
        /// <summary>
        /// Opens an existing high score container. 
        /// </summary>
        /// <param name="storageDevice">The location to be opened.</param>
        /// <param name="saveGameName">The name of the savegame.</param>
        /// <returns></returns>
        private static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Blocks the calling thread until the container opens. The score thread's save and
            // load call it.
            IAsyncResult openResult = storageDevice.BeginOpenContainer(saveGameName, null, null);
            openResult.AsyncWaitHandle.WaitOne();
            StorageContainer container = storageDevice.EndOpenContainer(openResult);
            openResult.AsyncWaitHandle.Close();
            return container;
        }

        /// <summary>
        /// Saves a high score list to a specified drive.
        /// </summary>
        /// <param name="device">The storage device to use.</param>
        private void saveHighScores(StorageDevice device)
        {
            try
            {
                // Open a storage container.
                StorageContainer container = OpenContainer(device, mUniqueGameName);

                Stream stream;
                //Check to see whether the save exists.
                string filename = "highscores.sav";
                // Truncate empties an existing file, so bytes of a longer earlier save can't trail
                // the new XML. OpenOrCreate covers the first save.
                if (container.FileExists(filename))
                {
                    // Open the file.
                    stream = container.OpenFile(filename, FileMode.Truncate);
                }
                else
                {
                    // Create the file.
                    stream = container.OpenFile(filename, FileMode.OpenOrCreate);
                }


                // Convert the data to a stream and write it to the file.
                XmlSerializer serializer = new XmlSerializer(typeof(List<HighScoreList>));

                try
                {
                    serializer.Serialize(stream, mLocalScoreLists);
                }
                finally
                {
                    // Close the file.
                    stream.Close();

                    // Dispose the container, to commit changes.
                    container.Dispose();
                }
                // The callback runs only after a successful save, and it runs on the score thread.
                mDebugString = "High score save complete";

                XNALog.debug(mDebugString + "\n");
                if (mPostSaveCallback != null)
                    mPostSaveCallback();
            }
            catch (Exception e)
            {
                // A failed save is not retried: Update clears the request after this returns
                // either way.
                mDebugString = "Failed to save?" + e.ToString();
            }
        }
        public int getNumTables()
        {
            return mLocalScoreLists.Count;
        }

        /// <summary>
        /// Loads a list of highscores a specified drive.
        /// </summary>
        /// <param name="device">The storage device to use.</param>
        private void loadHighScores(StorageDevice device)
        {
            mDebugString = "High score load started";
            XNALog.debug(mDebugString + "\n");
            try
            {
                // Open a storage container.
                StorageContainer container = OpenContainer(device, mUniqueGameName);

                // Check to see whether the save exists.
                string filename = "highscores.sav";
                // A missing file is not treated as an error. The tables keep their contents and
                // mPostLoadCallback still runs.
                if (container.FileExists(filename))
                {
                    // Open the file.
                    Stream stream = container.OpenFile(filename, FileMode.Open);

                    // Read the data from the file.
                    XmlSerializer serializer = new XmlSerializer(typeof(List<HighScoreList>));
                    try
                    {
                        // The file replaces the whole list, so the number of tables becomes
                        // whatever was saved, not numTables.
                        List<HighScoreList> lLoaded = (List<HighScoreList>)serializer.Deserialize(stream);
                        // the game thread reads the tables while this thread replaces them
                        lock (mMutex)
                        {
                            mLocalScoreLists = lLoaded;
                        }
                        mDebugString = "High score load complete";
                    }
                    catch (Exception)
                    {
                        // A file that fails to parse leaves the tables as they were. The stream is
                        // still closed and the callback still runs.
                        mDebugString = "Failed to load?";
                    }

                    // Close the file.
                    stream.Close();
                    XNALog.debug(mDebugString + "\n");
                }
                else
                {
                    mDebugString = "Load failed - high score file not found";
                    XNALog.debug(mDebugString + "\n");
                }

                // Dispose the container, to commit changes.
                container.Dispose();
                // Skipped when the container or the file cannot be opened or closed.
                if (mPostLoadCallback != null)
                    mPostLoadCallback();
            }
            catch (Exception e)
            {
                mDebugString = "Failed to load?" + e.ToString();
            }
        }

        private void restartSearch()
        {
            // Clearing the search result makes the score thread start a new find on its next
            // networked pass.
            mSessionSearchResult = null;
            mSessionCreateResult = null;
            mSessionJoinResult = null;
            if (mNetworkSession != null)
                mNetworkSession.Dispose();
            mNetworkSession = null;
        }

        /// <summary>
        /// Runs as the find callback, off the score thread. It chains a further find, a create or a
        /// join.
        /// </summary>
        private void searchCompleteResult(IAsyncResult ar)
        {
            try
            {
                AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(ar);

                if (availableSessions.Count == 0)
                {
                    mNumSearchAttempts++;
                    // Up to ten empty finds are retried before a session is created instead.
                    if (mNumSearchAttempts < 10)
                    {
                        mDebugString = "Session search complete - no sessions found after " + mNumSearchAttempts + " attempts! Retrying...";
                        AsyncCallback searchCallback = new AsyncCallback(searchCompleteResult);
                        mSessionSearchResult = NetworkSession.BeginFind(mSessionType, 1, null, searchCallback, mSessionSearchObject);
                    }
                    else
                    {
                        mNumSearchAttempts = 0;
                        // One local gamer, up to 31 gamers in all.
                        mSessionCreateResult = NetworkSession.BeginCreate(mSessionType,
                        1,
                        31,
                        new AsyncCallback(createCompleteResult),
                        mSessionCreateObject);
                        mDebugString = "Session search complete - no sessions found after " + mNumSearchAttempts + " attempts! Creating a new session...";
                    }
                }
                else
                {
                    // Finds that return sessions count toward the attempts too.
                    mNumSearchAttempts++;
                    bool done = false;

                    foreach (AvailableNetworkSession session in availableSessions)
                    {
                        // Joins the first session with a free public slot. If none has one,
                        // another find starts.
                        if (session.OpenPublicGamerSlots > 0)
                        {
                            mSessionJoinResult = NetworkSession.BeginJoin(session, new AsyncCallback(joinCompleteResult), mSessionJoinObject);
                            done = true;
                            mDebugString = "Session search complete - trying to join a session with " + session.CurrentGamerCount + " current players";
                            break;
                        }
                    }
                    if (!done)
                    {
                        mDebugString = "Session search complete - no sessions with free slots found after " + mNumSearchAttempts + " attempts! Retrying...";
                        AsyncCallback searchCallback = new AsyncCallback(searchCompleteResult);
                        mSessionSearchResult = NetworkSession.BeginFind(mSessionType, 1, null, searchCallback, mSessionSearchObject);
                    }
                }
            }
            catch (Exception )
            {
                // Any failure resets the search, so the score thread tries again.
                restartSearch();
                mDebugString = "Global Highscores are unavailable in trial mode!";
            }
        }

        private void createCompleteResult(IAsyncResult ar)
        {
            try
            {
                mNetworkSession = NetworkSession.EndCreate(ar);
                if (mNetworkSession != null)
                {
                    // Late joiners are let in, and hosting can pass to another gamer when the host
                    // leaves.
                    mNetworkSession.AllowJoinInProgress = true;
                    mNetworkSession.AllowHostMigration = true;
                    mDebugString = "New network session created";
                }
            }
            catch (Exception )
            {
                restartSearch();
                mDebugString = "Exception when creating network session";
            }
        }

        private void joinCompleteResult(IAsyncResult ar)
        {
            try
            {
                mNetworkSession = NetworkSession.EndJoin(ar);
                mDebugString = "Joined existing network session";
            }
            catch (Exception )
            {
                restartSearch();
                mDebugString = "Exception when joining network sesssion";
            }
        }

        /// <summary>
        /// The score update thread.
        /// Controls all multiplayer, and disk access.
        /// </summary>
        void Update()
        {
            mScoreUpdateThread.SetProcessorAffinity(3);
            // Runs until the game's Exiting handler clears the field.
            while (mScoreUpdateThread != null)
            {
                mUpdates++;
                // Paces the loop at no more than about 33 passes a second.
                Thread.Sleep(30);
                if (mNetworkSession != null)
                {
                    //Let game network session process new messages.
                    mNetworkSession.Update();
                }

                //No high score save/load IO requested, and the highscores are enabled (i.e. not WP8 highscores).
                if (mSaveRequested == false && mLoadRequested == false && mNetworkSessionDisabled == false)
                {
                    //Not in trial mode, and the network session is set up.
                    if (Guide.IsTrialMode != true)
                    {
                        try
                        {
                            //No network session search/join/create, so create one.
                            if (mSessionSearchResult == null)
                            {
                                AsyncCallback searchCallback = new AsyncCallback(searchCompleteResult);
                                mSessionSearchResult = NetworkSession.BeginFind(mSessionType, 1, null, searchCallback, mSessionSearchObject);
                            }
                            else if (mNetworkSession != null)
                            { //There's a network session run, so we need to upload and download our highscores.

                                //If there's more score data to be sent.
                                if (mSendMoreData == true)
                                {
                                    //Network session is running, and there's more scores to send...
                                    mSendMoreData = false;
                                    // Sends one entry of the current table per timer tick, from
                                    // every local gamer to every remote gamer.
                                    if (mCurrentScoreSendIndex < mLocalScoreLists[mCurrentScoreTableIndex].mList.Count)
                                    {
                                        HighScore highScore = mLocalScoreLists[mCurrentScoreTableIndex].mList[mCurrentScoreSendIndex];
                                        foreach (LocalNetworkGamer gamer in mNetworkSession.LocalGamers)
                                        {
                                            foreach (NetworkGamer remoteGamer in mNetworkSession.RemoteGamers)
                                            {
                                                // The packet layout is name, score, table; the reads
                                                // below must keep this order.
                                                mPacketWriter.Write(highScore.Name);
                                                mPacketWriter.Write(highScore.Score);
                                                mPacketWriter.Write(mCurrentScoreTableIndex);
                                                gamer.SendData(mPacketWriter, SendDataOptions.InOrder, remoteGamer);
                                            }
                                        }
                                        mCurrentScoreSendIndex++;
                                    }
                                }
                               
                                //Move to the next high score table when we've exhausted a highscore list.
                                if (mCurrentScoreSendIndex >= mLocalScoreLists[mCurrentScoreTableIndex].mList.Count)
                                {
                                    // After the last entry, or at once for an empty table, the
                                    // cursor moves to the next table and wraps to 0. With tables
                                    // of 3 and 0 entries it sends 3 scores and then starts table 0
                                    // again.
                                    mCurrentScoreSendIndex = 0;
                                    mCurrentScoreTableIndex++;
                                    if (mCurrentScoreTableIndex >= mLocalScoreLists.Count)
                                    {
                                        mCurrentScoreTableIndex = 0;
                                    }
                                }

                                for (int i = 0; i < mNetworkSession.LocalGamers.Count; ++i)
                                {
                                    // Drains every waiting packet on each pass.
                                    while (mNetworkSession.LocalGamers[i].IsDataAvailable)
                                    {
                                        mNetworkSession.LocalGamers[i].ReceiveData(mPacketReader, out mIncomingSender);
                                        mIncomingName = mPacketReader.ReadString();
                                        mIncomingScore = mPacketReader.ReadInt32();
                                        mIncomingTable = mPacketReader.ReadInt32();
                                        mDebugString = "Receiving highscore data from " + mIncomingSender.Gamertag;
                                        lock (mMutex)
                                        {
                                            // Received scores go straight into the tables,
                                            // bypassing the queue.
                                            AddHighScoreInternal(mIncomingName, mIncomingScore, mIncomingTable);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception )
                        {
                            //Reset all the networking so that we don't get caught in an update loop.
                            restartSearch();
                        }
                    }
                    //Move the pending scores out of the shared queue.
                    Monitor.Enter(mMutex);
                    
                    // Queued scores move only on passes with no save or load requested. They are
                    // copied under the lock and each is then added under its own lock, so
                    // AddHighScore callers wait only briefly.
                    List<PendingHighScore> scores = new List<PendingHighScore>(mPendingScores.Count);
                    foreach (var score in mPendingScores)
                    {
                        scores.Add(score);
                    }
                    
                    mPendingScores.Clear();
                    Monitor.Exit(mMutex);

                    foreach (var score in scores)
                    {
                        lock (mMutex)
                        {
                            AddHighScoreInternal(score.Score.Name, score.Score.Score, score.TableIndex);
                        }
                    }
                }


                //Handle edge cases, where the disk save storage isn't quite ready.
                if (mSaveRequested && mbSafeToAccessDisk) 
                { 
                    // If we don't have a device yet, and the prompt is not visible, pop prompt.
                    if (mDevice != null && mDevice.IsConnected)
                    {
                        saveHighScores(mDevice);
                        // The request is cleared even if the save failed.
                        mSaveRequested = false;
                    }
                    else if (!Guide.IsVisible && mAsyncResult == null)
                    {
                        // mAsyncResult stays set while the selector is open, so save and load
                        // never open a second one.
                        mAsyncResult = StorageDevice.BeginShowSelector(new AsyncCallback(GetStorageDeviceResult),
                                                                            null);
                        
                    }
                }

                //Handle edge cases, where the disk load storage isn't quite ready.
                if (mLoadRequested)
                {
                    // Until disk access is allowed the request stays set. That also holds back
                    // save requests, networking and queued scores.
                    if (mbSafeToAccessDisk)
                    {
                        // If we don't have a device yet, and the prompt is not visible, pop prompt.
                        if (mDevice != null && mDevice.IsConnected)
                        {
                            loadHighScores(mDevice);
                            // Cleared whether or not the load succeeded.
                            mLoadRequested = false;
                        }
                        else if (!Guide.IsVisible)
                        {
                            if (mAsyncResult == null)
                            {
                                mAsyncResult = StorageDevice.BeginShowSelector(new AsyncCallback(GetStorageDeviceResult),
                                                                                null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for StorageDevice.BeginShowSelector.
        /// Used to reload or resave highscores when a storage device has been selected. 
        /// </summary>
        /// <param name="result">Async result of a storage device being selected by the device selector.</param>
        void GetStorageDeviceResult(IAsyncResult result)
        {
            // A missing or disconnected device leads the next save or load pass to open the
            // selector again.
            mDevice = StorageDevice.EndShowSelector(result);
            mAsyncResult = null;
        }

        /// <summary>
        /// Sets the sorting order of a high score table.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="reverse"></param>
        public void reverseTableSortOrder(int index, bool reverse)
        {
            // Out-of-range indices are ignored.
            if (index < mLocalScoreLists.Count)
            {
                // mAscendingOrder true keeps the highest score first, so passing reverse as true
                // puts the lowest first.
                mLocalScoreLists[index].mAscendingOrder = !reverse;
            }
        }
        /// <summary>
        /// Gets the score a specified gamer in a high score list.
        /// </summary>
        /// <param name="name">The name of the guy to look up.</param>
        /// <param name="tableIndex">The high score table to lookup.</param>
        /// <returns></returns>
        private int GetCurrentScore(string name, int tableIndex)
        {
            // Returns the score of the first matching entry and throws when the name is absent.
            foreach (HighScore score in mLocalScoreLists[tableIndex].mList)
            {
                if (score.Name == name)
                {
                    return score.Score;
                }
            }

            throw new Exception("Name not found");
        }
        /// <summary>
        /// Adds a high score to the local high score list.
        /// </summary>
        /// <param name="name">The name of the person setting the high score.</param>
        /// <param name="lnscore">The new high score.</param>
        /// <param name="tableIndex">The table index.</param>
        /// <returns>True if successful.</returns>
        public bool AddHighScore(string name, int lnscore, int tableIndex)
        {
            // The score reaches the table only on a later pass of the score thread, so reads
            // straight after this call don't include it. The return value is always true.
            Monitor.Enter(mMutex);
            //Don't add something instantly - we want to add it asynchronously.
            PendingHighScore pendingscore = new PendingHighScore();
            pendingscore.Score.Name = name;
            pendingscore.Score.Score = lnscore;
            pendingscore.TableIndex = tableIndex;
            mPendingScores.Add(pendingscore);
            Monitor.Exit(mMutex);
            return true;
        }


        /// <summary>
        /// Adds a high score to the local highscore list.
        /// </summary>
        /// <param name="name">The name of the person that has the high score.</param>
        /// <param name="lnscore">The high score</param>
        /// <param name="tableIndex">The high score table.</param>
        /// <returns></returns>
        private bool AddHighScoreInternal(string name, int lnscore, int tableIndex)
        {
            // Callers hold mMutex, and tableIndex must name an existing table.
            bool entryadded = false;
            HighScore newScore = new HighScore();
            newScore.Name = name;
            newScore.Score = lnscore;

            //On first go, just pop a score in.
            if (mLocalScoreLists[tableIndex].mList.Count == 0)
            {
                mLocalScoreLists[tableIndex].mList.Add(newScore);
            }
            else
            {
                //We are ordering in ascending order. i.e. highest score first.
                if (mLocalScoreLists[tableIndex].mAscendingOrder == true)
                {
                    // go through the list, and find a score less than the new score. When one is found, insert the new score, before the item that is greater/equal than the new score.
                    for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; i++)
                    {
                        // In highest-first order the new score goes before the first lower one, so
                        // ties with other names stay ahead of it. For example, 500, 300 plus 300
                        // under a new name ends as 500, 300, 300 with the new entry last. An equal
                        // score under the same name stops the search and adds nothing.
                        if (entryadded == false && mLocalScoreLists[tableIndex].mList[i].Score < lnscore)
                        {
                            mLocalScoreLists[tableIndex].mList.Insert(i, newScore);
                            entryadded = true;
                            break;
                        }
                        else if (entryadded == false && mLocalScoreLists[tableIndex].mList[i].Score == lnscore && mLocalScoreLists[tableIndex].mList[i].Name == name)
                        {
                            //Don't add the same score twice.
                            entryadded = true;
                            break;
                        }
                    }
                }
                else
                {
                    //We are ordering in descending order. i.e. lowest score first.
                    if (mLocalScoreLists[tableIndex].mList.Count == 1 && mLocalScoreLists[tableIndex].mList[0].Name != name)
                    {
                        if (lnscore < mLocalScoreLists[tableIndex].mList[0].Score)
                        {
                            mLocalScoreLists[tableIndex].mList.Insert(0, newScore);
                            entryadded = true;
                        }
                        else
                        {
                            mLocalScoreLists[tableIndex].mList.Add(newScore);
                            entryadded = true;
                        }
                    }
                    // Walks from the end and inserts after the last lower score, so the new score
                    // goes ahead of ties. For example, 100, 300 plus a new 300 ends as 100, new
                    // 300, 300.
                    for (int i = mLocalScoreLists[tableIndex].mList.Count - 1; i >= 0; i--)
                    {
                        if (entryadded == false && mLocalScoreLists[tableIndex].mList[i].Score < lnscore)
                        {
                            mLocalScoreLists[tableIndex].mList.Insert(i + 1, newScore);
                            entryadded = true;
                            break;
                        }
                        else if (entryadded == false && mLocalScoreLists[tableIndex].mList[i].Score == lnscore && mLocalScoreLists[tableIndex].mList[i].Name == name)
                        {
                            //Don't add the same score twice.
                            entryadded = true;
                            break;
                        }
                    }
                }
                //If we've got this far, we need to add the score to the end of the list, because it's either the lowest score, or the only score in the list.
                if (entryadded == false)
                {
                    // Nothing ranked the score, so it is the lowest: last in highest-first order,
                    // first in lowest-first order.
                    if (mLocalScoreLists[tableIndex].mAscendingOrder == true)
                    {
                        mLocalScoreLists[tableIndex].mList.Add(newScore);
                    }
                    else
                    {
                        mLocalScoreLists[tableIndex].mList.Insert(0, newScore);
                    }
                }

                // Keeps only the first entry for this name, which is its best score in either
                // order. The rest are removed, including the new one when it ranks lower. For
                // example, A 600, B 500 plus A 400 leaves A 600, B 500.
                int listsize = 0;

                //Collapse and remove any duplicates.
                    for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count;)
                    {
                        if (mLocalScoreLists[tableIndex] != null && mLocalScoreLists[tableIndex].mList[i] != null && mLocalScoreLists[tableIndex].mList[i].Name == name)
                        {
                            listsize++;
                            if (listsize > 1)
                            {
                                mLocalScoreLists[tableIndex].mList.RemoveAt(i);
                            }
                            else
                            {
                                i++;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
            }
            
            return entryadded;
        }

        

        public HighScore getHighScore(int index, int tableIndex)
        {
            lock (mMutex)
            {
                // Indices past the end give null.
                if (tableIndex < mLocalScoreLists.Count && index < mLocalScoreLists[tableIndex].mList.Count)
                {
                    return mLocalScoreLists[tableIndex].mList[index];
                }

                return null;
            }
        }

        public int getNumHighScores(int tableIndex)
        {
            lock (mMutex)
            {
                // A table index past the end gives 0.
                if (tableIndex < mLocalScoreLists.Count)
                {
                    return mLocalScoreLists[tableIndex].mList.Count;
                }

                return 0;
            }
        }

        public int GetGlobalPosition(int lnScore, int tableIndex)
        {
            lock (mMutex)
            {
                // Returns the index of the first lower score, so a score ranks after equal ones,
                // as in a highest-first table. For 500, 300, 100, a score of 300 gives 2, and a
                // score below them all gives the count.
                if (mLocalScoreLists[tableIndex].mList.Count > 0)
                {
                    for (int i=0; i<mLocalScoreLists[tableIndex].mList.Count; ++i)
                    {
                        if (lnScore > mLocalScoreLists[tableIndex].mList[i].Score)
                        {
                            return i;
                        }
                    }
                }

                return mLocalScoreLists[tableIndex].mList.Count;
            }
        }


        /// <summary>
        /// Gets the global position of a particular player - the highest is always 0, -1 if not found. 
        /// </summary>
        /// <param name="name">The name to look for.</param>
        /// <param name="tableIndex">The high score table index.</param>
        /// <returns></returns>
        public int GetGlobalPosition(string name, int tableIndex)
        {
            lock (mMutex)
            {
                for (int i = 0; i < mLocalScoreLists[tableIndex].mList.Count; ++i)
                {
                    if (name == mLocalScoreLists[tableIndex].mList[i].Name)
                    {
                        return i;
                    }
                }
                // Returns -1 when the name is absent.
                return -1;
            }
        }

        /// <summary>
        /// Gets the score needed to get onto the next position on the leader board.
        /// </summary>
        /// <param name="lnScore">The new score.</param>
        /// <param name="tableIndex">The 
        /// table index.</param>
        public int GetScoreUntilNextPosition(int lnScore, int tableIndex)
        {
            // Monitor locks are reentrant, so the calls below that lock mMutex again do not block.
            lock (mMutex)
            {
                int name_i = GetGlobalPosition(lnScore, tableIndex);
                //Find the next distinctive highest score...
                if (name_i > 0)
                {
                    // Steps up past entries equal to the score to reach the next higher one. For
                    // 500, 300, 100, a score of 200 gives 300 - 200 = 100. For 500, 300, 300, a
                    // score of 300 gives 500 - 300 = 200. At the top, or when every entry above
                    // ties, the result is 0.
                    int score_i = name_i - 1;
                    while (score_i > 0 && getHighScore(score_i, tableIndex).Score == lnScore)
                        score_i--;

                    if (score_i >= 0)
                    {
                        int score_next = getHighScore(score_i, tableIndex).Score;
                        return score_next - lnScore;
                    }
                }
                return 0;
            }
        }
    }
}
