/*
 * Records per-frame timings for the update, physics and render phases plus named sub-sections, and
 * draws them as on-screen graphs. Each frame the caller brackets work with StartUpdate/EndUpdate,
 * StartPhysics/EndPhysics and StartRender/EndRender, and brackets named spans with the StartSub
 * and StopSub calls; each Start call records the span measured by the previous pair. NumUpdates,
 * advanced only by StartUpdate, picks the ring-buffer slot that every phase and sub-item writes
 * into. Times are stored as seconds times 60, so 1.0 is one sixtieth of a second, and the three
 * drawing methods turn them into screen positions through mrScale.
 */
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

#endregion


namespace XNACommon
{
    public class PerfMon 
	{
        #region class_fields
        /// <summary>
        /// Smoothed self times in seconds for the last update, render and physics spans; each Start
        /// call moves them halfway toward the newest reading.
        /// </summary>
        private float mrLastUpdateTime = 0;
        private float mrLastRenderTime = 0;
        private float mrLastPhysicsTime = 0;
        /// <summary>
        /// Ring buffers of mnNumSamples entries holding frame-scaled samples, indexed by NumUpdates
        /// modulo mnNumSamples.
        /// </summary>
        private float[] mrPreviousUpdateTimes;
        private float[] mrPreviousRenderTimes;
        private float[] mrPreviousPhysicsTimes;
        /// <summary>
        /// Each measures the whole span between a phase's Start and End calls; time spent in named
        /// sub-items is later subtracted from the update and render totals.
        /// </summary>
        Stopwatch mTotalRenderTime = new Stopwatch();
        Stopwatch mTotalUpdateTime = new Stopwatch();
        Stopwatch mTotalPhysicsTime = new Stopwatch();
        /// <summary>
        /// Replaced by the constructor argument; these arrays and every ProfileItem buffer share
        /// this length.
        /// </summary>
        int mnNumSamples = 10 * 128;
        /// <summary>
        /// Frame counter advanced only by StartUpdate; its remainder by mnNumSamples is the slot
        /// written this frame.
        /// </summary>
        int NumUpdates = 0;
        /// <summary>
        /// Step between drawn samples in RenderMinimal and Render; 1 draws every sample, 2 every
        /// other one.
        /// </summary>
        int mnDetail = 1;
        /// <summary>
        /// When true, the point graphs show at most mnRollingSamples slots ending just before the
        /// current slot instead of the whole buffer.
        /// </summary>
        public bool mbRollingSamples = true;
        /// <summary>
        /// When true, every timing and drawing method returns at once without recording or drawing.
        /// </summary>
        public bool mbReleaseMode = false;
        /// <summary>
        /// Set by Render when the newest total mark lands below y 720; cleared at the start of each
        /// Render call.
        /// </summary>
        public bool mbSlowFrame = false;
        /// <summary>
        /// Pixels per frame-scaled unit: with 700, a span of one sixtieth of a second sits at y
        /// 700, where the red tick markers are drawn.
        /// </summary>
        public float mrScale = 700;
        public int mnRollingSamples = 128;
        /// <summary>
        /// Segments in RenderStacked no taller than this many pixels are neither drawn nor used for
        /// label placement.
        /// </summary>
        public int mnMinHeight = 128;

        private SpriteBatch mSpriteBatch;
        /// <summary>
        /// Named sub-sections keyed by name and created on first start; update and render names are
        /// kept apart, so one name may appear in both.
        /// </summary>
        Dictionary<string, ProfileItem> mUpdateItems;
        Dictionary<string, ProfileItem> mRenderItems;

        #endregion


        #region SYSTEM
        /// <summary>
        /// Throws when the sprite batch is null. lnSamples must be positive, since slot selection
        /// takes a remainder by it; lnDetail sets the sample step used when drawing.
        /// </summary>
        public PerfMon(SpriteBatch lSpriteBatch, int lnSamples, int lnDetail)
        {
			
            if (lSpriteBatch == null)
            {
                throw new Exception("Null spritebatch? Did you init too early?");
            }

            mnDetail = lnDetail;
            mSpriteBatch = lSpriteBatch;
            mnNumSamples = lnSamples;
            mrPreviousUpdateTimes = new float[mnNumSamples];
            mrPreviousRenderTimes = new float[mnNumSamples];
            mrPreviousPhysicsTimes = new float[mnNumSamples];

            mUpdateItems = new Dictionary<string, ProfileItem>();
            mRenderItems = new Dictionary<string, ProfileItem>();
        }

        /// <summary>
        /// One named sub-section: its stopwatch, the colour fixed when it was first started, and
        /// its own ring buffer of samples.
        /// </summary>
        public class ProfileItem
        {
            public string mName;
            public Color mCol;
            /// <summary>
            /// Raw seconds of the last completed span, subtracted from the phase total by
            /// StartUpdate or StartRender.
            /// </summary>
            public float mrPreviousTime;
            public Stopwatch mStopWatch;
            public float[] mrPreviousTimes;
            /// <summary>
            /// Label height accumulated by RenderStacked across its columns and divided down at the
            /// last column.
            /// </summary>
            public float mrAverageY = 0;

            public ProfileItem(int lnItems, string lName, Color lCol)
            {
                mCol = lCol;
                mName = lName;
                mStopWatch = new Stopwatch();
                mrPreviousTimes = new float[lnItems];
            }
        }




        #endregion
        #region public
        /// <summary>
        /// Stops a named update span; throws when the name was never started or its stopwatch is
        /// not running.
        /// </summary>
        public void StopSubUpdate(string lName)
        {
            if (mbReleaseMode)
            {
                return;
            }

            ProfileItem lItem = mUpdateItems.ContainsKey(lName) ? mUpdateItems[lName] : null;
           
            
            if (lItem == null)
            {
                throw new Exception("Error, " + lName + " can't be stopped, it doesn't exist!");
            }
            else
            {
                if (!lItem.mStopWatch.IsRunning)
                {
                    throw new Exception("Error, " + lName + " is not running!");
                }
                else
                {
                    lItem.mStopWatch.Stop();
                }
            }
        }
        /// <summary>
        /// Opens a named update span, creating the item on first use; the colour only takes effect
        /// on creation. The elapsed time of the previous span is recorded before the watch is
        /// reset, so the sample lands in the slot chosen by the latest StartUpdate.
        /// </summary>
        public void StartSubUpdate(string lName, Color lColor)
        {
            if (mbReleaseMode)
            {
                return;
            }

            ProfileItem lItem = null;
            // An unknown name makes the indexer throw; the empty catch leaves lItem null so the
            // item is created below.
            try
            {
                 lItem = mUpdateItems[lName];
            }
            catch {}
            
            
            if (lItem == null)
            {
                Console.WriteLine("Added new update profile item " + lName);
                lItem = new ProfileItem(mnNumSamples, lName, lColor);
                mUpdateItems.Add(lName, lItem);
            }
                   
            //Record our previous time
            float rVal = lItem.mStopWatch.ElapsedTicks / 100f / (Stopwatch.Frequency / 100f);
            // Averages this span with the previous one after frame scaling: spans of 0.004 s then
            // 0.006 s give (0.36 + 0.24) / 2 = 0.30.
            lItem.mrPreviousTimes[NumUpdates % mnNumSamples] = (rVal * 60 + lItem.mrPreviousTime * 60) / 2;
            lItem.mrPreviousTime = rVal;

            

            //Start watch
            if (lItem.mStopWatch.IsRunning)
            {
                // A name can be open only once at a time; StopSubUpdate must close it before the
                // next start.
                throw new Exception("Error, " + lName + " is already running!");
            }
            else
            {
                // Reset clears the elapsed time already recorded above, so each sample covers one
                // span only.
                lItem.mStopWatch.Reset();
                lItem.mStopWatch.Start();
            }
        }
        
        /// <summary>
        /// Mirrors StopSubUpdate for render sub-sections, with the same two error cases.
        /// </summary>
        public void StopSubRender(string lName)
        {
            if (mbReleaseMode)
            {
                return;
            }

            ProfileItem lItem = mRenderItems.ContainsKey(lName) ? mRenderItems[lName] : null;


            if (lItem == null)
            {
                throw new Exception("Error, " + lName + " can't be stopped, it doesn't exist!");
            }
            else
            {
                if (!lItem.mStopWatch.IsRunning)
                {
                    throw new Exception("Error, " + lName + " is not running!");
                }
                else
                {
                    lItem.mStopWatch.Stop();
                }
            }
        }
        /// <summary>
        /// Same flow as StartSubUpdate for render items, except that the sample is the latest span
        /// alone, not averaged with the previous one.
        /// </summary>
        public void StartSubRender(string lName, Color lColor)
        {
            if (mbReleaseMode)
            {
                return;
            }

            ProfileItem lItem = null;
            try
            {
                lItem = mRenderItems[lName];
            }
            catch { }


            if (lItem == null)
            {
                Console.WriteLine("Added new Render profile item " + lName);
                lItem = new ProfileItem(mnNumSamples, lName, lColor);
                mRenderItems.Add(lName, lItem);
            }


            //Record our previous time
            float rVal = lItem.mStopWatch.ElapsedTicks / 100f / (Stopwatch.Frequency / 100f);
            lItem.mrPreviousTimes[NumUpdates % mnNumSamples] = rVal * 60;
            lItem.mrPreviousTime = rVal;

           
            

            //Start watch
            if (lItem.mStopWatch.IsRunning)
            {
                throw new Exception("Error, " + lName + " is already running!");
            }
            else
            {
                lItem.mStopWatch.Reset();
                lItem.mStopWatch.Start();
            }
        }


        /// <summary>
        /// Closes the previous update sample and starts timing a new one; EndUpdate must stop the
        /// watch in between, or the reading keeps growing into the following frame.
        /// </summary>
        public void StartUpdate()
        {
            if (mbReleaseMode)
            {
                return;
            }

            // Incremented before writing, so this frame's samples go to the new slot; with 1280
            // samples, update 1300 writes slot 20.
            NumUpdates++;

            float rVal = mTotalUpdateTime.ElapsedTicks / 100f / (Stopwatch.Frequency / 100f);
            // Removes the smoothed physics time and each sub-item's last span so only the update's
            // own time remains, treating physics as running inside the update span.
            rVal -= mrLastPhysicsTime;
            
            Dictionary<string, ProfileItem>.ValueCollection vals = mUpdateItems.Values;
            foreach (ProfileItem i in vals)
            {
                rVal -= i.mrPreviousTime;
            }

            // Halfway smoothing: a previous value of 0.010 s and a new reading of 0.006 s give
            // 0.008 s, stored below as 0.48.
            mrLastUpdateTime += (rVal - mrLastUpdateTime) / 2;

            mrPreviousUpdateTimes[( NumUpdates) % mnNumSamples] = mrLastUpdateTime * 60;
            mTotalUpdateTime.Reset();
            mTotalUpdateTime.Start();
        }

        /// <summary>
        /// Stops the update watch; StartUpdate reads it on the next frame.
        /// </summary>
        public void EndUpdate()
        {
            if (mbReleaseMode)
            {
                return;
            }

            mTotalUpdateTime.Stop();
        }

        /// <summary>
        /// Same self-time calculation as StartUpdate for the render phase, but it does not advance
        /// NumUpdates, so it writes the slot chosen by the latest StartUpdate.
        /// </summary>
        public void StartRender()
        {
            if (mbReleaseMode)
            {
                return;
            }

            

            float rVal = mTotalRenderTime.ElapsedTicks / 100f / (Stopwatch.Frequency / 100f);
            Dictionary<string, ProfileItem>.ValueCollection vals = mRenderItems.Values;
            foreach (ProfileItem i in vals)
            {
                rVal -= i.mrPreviousTime;
            }

            mrLastRenderTime += (rVal - mrLastRenderTime) / 2;

            mrPreviousRenderTimes[(NumUpdates) % mnNumSamples] = mrLastRenderTime * 60;
            mTotalRenderTime.Reset();
            mTotalRenderTime.Start();
        }

        public void EndRender()
        {
            if (mbReleaseMode)
            {
                return;
            }

            mTotalRenderTime.Stop();
        }

        /// <summary>
        /// Physics has no sub-items; its smoothed time is stored as is and is also taken out of the
        /// update self time.
        /// </summary>
        public void StartPhysics()
        {
            if (mbReleaseMode)
            {
                return;
            }

            

            float rVal = mTotalPhysicsTime.ElapsedTicks / 100f / (Stopwatch.Frequency / 100f);
            mrLastPhysicsTime += (rVal - mrLastPhysicsTime) / 2;

            mrPreviousPhysicsTimes[(NumUpdates) % mnNumSamples] = mrLastPhysicsTime * 60;
            mTotalPhysicsTime.Reset();
            mTotalPhysicsTime.Start();
        }

        public void EndPhysics()
        {
            if (mbReleaseMode)
            {
                return;
            }

            mTotalPhysicsTime.Stop();
        }

        /// <summary>
        /// Draws a compact point graph: for each sample column, marks for the whole update time
        /// (self plus named items), physics, the whole render time and their total, drawn lower as
        /// time grows. Returns early when either the texture or the font is missing.
        /// </summary>
        public void RenderMinimal(Texture2D lTex, SpriteFont lFont)
        {
            if (mbReleaseMode)
            {
                return;
            }

            if (lTex == null)
            {
                return;
            }

            if (lFont == null)
            {
                return;
            }

            // Additive blending makes overlapping marks brighten rather than hide each other.
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);

            int nStart = 0;
            int nEnd = mnNumSamples;


            if (mbRollingSamples)
            {
                // Rolling mode shows up to mnRollingSamples slots ending just before the current
                // slot, without wrapping: with slot 20 and 128 rolling samples, the start clamps
                // to 0 and only slots 0 to 19 are drawn.
                nStart = NumUpdates % mnNumSamples - mnRollingSamples;
                if (nStart < 0)
                {
                    nStart = 0;
                }

                nEnd = NumUpdates % mnNumSamples;
            }

            for (int i = nStart; i < nEnd; i += mnDetail)
            {
                float rMaxTime = mrPreviousUpdateTimes[i];
                Dictionary<string, ProfileItem>.ValueCollection vals = mUpdateItems.Values;
                foreach (ProfileItem p in vals)
                {
                    rMaxTime += p.mrPreviousTimes[i];
                }

                float rMaxTime2 = mrPreviousRenderTimes[i];
                vals = mRenderItems.Values;
                foreach (ProfileItem p in vals)
                {
                    rMaxTime2 += p.mrPreviousTimes[i];
                }

                Rectangle lRect = new Rectangle(0, 0, 8, 8);
                // Spreads the buffer over 1280 pixels, so 1280 samples give one pixel per sample
                // and 640 samples give two.
                lRect.X = (int)(i * (1280f / mnNumSamples));
                lRect.Y = (int)(rMaxTime * mrScale);

                Color lCol = Color.Green;
                lRect.Width = 24;
                lRect.Height = 4;
                
                // In rolling mode the column just before the current slot is the last the loop
                // reaches; in either mode it is drawn white and labelled.
                if (i + 1== NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    mSpriteBatch.DrawString(lFont, "---Update", new Vector2(lRect.X + 32, lRect.Y), Color.Green, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }

                mSpriteBatch.Draw(lTex, lRect, lCol);
                lRect.Y = (int)(mrPreviousPhysicsTimes[i] * mrScale);
                


                lCol = Color.Orange;
                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    lRect.X -= 8;
                    lRect.Y -= 8;
                    lRect.Width += 16;
                    lRect.Height += 16;
                    mSpriteBatch.DrawString(lFont, "---Physics", new Vector2(lRect.X + 32, lRect.Y), Color.Orange, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }

                
                mSpriteBatch.Draw(lTex, lRect, lCol);
                lRect.Y = (int)(rMaxTime2 * mrScale);

                lCol = Color.Cyan;
                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    lRect.Y -= 8;
                    mSpriteBatch.DrawString(lFont, "---Render", new Vector2(lRect.X + 32, lRect.Y), Color.Blue, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }


                mSpriteBatch.Draw(lTex, lRect, lCol);

                
                // The total is the full update time plus the full render time plus physics, placed
                // on the same scale.
                float rMaxTime3 = rMaxTime + rMaxTime2 + mrPreviousPhysicsTimes[i];
                rMaxTime3 *= mrScale;
                lRect.Y = (int)rMaxTime3;

                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lRect.Y -= 8;
                    mSpriteBatch.DrawString(lFont, "---TOTAL", new Vector2(lRect.X + 32, lRect.Y), Color.Purple, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }
                mSpriteBatch.Draw(lTex, lRect, Color.Purple);


                // Red ticks every 16 slots sit at y equal to mrScale, the one-sixtieth-second
                // line.
                if (i % 16 == 0)
                {
                    Rectangle lRect2 = new Rectangle((int)(i * (1280f / mnNumSamples)), (int)mrScale, 16, 16);
                    mSpriteBatch.Draw(lTex, lRect2, Color.Red);
                }
            }
            mSpriteBatch.End();
        }

        /// <summary>
        /// Draws a stacked bar in each of 1280 one-pixel columns: named update items, then named
        /// render items, then update self time in red and render self time in royal blue, each
        /// starting where the previous one ended. Physics is not included. A missing texture skips
        /// the bars but still draws labels; a missing font returns early.
        /// </summary>
        public void RenderStacked(Texture2D lTex, SpriteFont lFont)
        {
            if (mbReleaseMode)
            {
                return;
            }

            if (lFont == null)
            {
                return;
            }

            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            float rY = 0;

            Rectangle lRect = new Rectangle(0, 0, 0, 0);

            for (int i = 0; i < 1280; i++)
            {
                int nActualSlot = i;
                // Rotates the buffer so the current slot is the leftmost column and the slot
                // before it is the rightmost: with 1280 samples and slot 300, column 0 reads slot
                // 300 and column 980 reads slot 0. With fewer than 1280 samples, the pattern
                // repeats across the screen.
                nActualSlot += NumUpdates % mnNumSamples;
                nActualSlot %= mnNumSamples;

                rY = 0;
                lRect.X = i;
                lRect.Width = 1;

                Dictionary<string, ProfileItem>.ValueCollection vals = mUpdateItems.Values;
                foreach (ProfileItem p in vals)
                {
                    // rY holds the running bottom of the stack, so each segment begins where the
                    // previous one ended.
                    float rHeight = p.mrPreviousTimes[nActualSlot] * mrScale;
                    lRect.Y = (int)rY;
                    lRect.Height = (int)rHeight;
                    rY += rHeight;

                    // Only segments taller than mnMinHeight are drawn and used for label
                    // placement; shorter ones still push rY down.
                    if (lRect.Height > mnMinHeight)
                    {
                        if (lTex != null)
                        {
                            mSpriteBatch.Draw(lTex, lRect, p.mCol);
                        }

                        // The first 100 columns reset the average, and columns 100 to 1279 (1180
                        // of them) add their segment's top edge, hence the divisor of 1180.
                        // Columns whose segment was too short add nothing.
                        if (i < 100)
                        {
                            p.mrAverageY = 0;
                        }
                        else
                        {
                            p.mrAverageY += rY - rHeight;
                        }


                        if (i == 1279)
                        {
                            p.mrAverageY /= 1180; //Full-valued average
                            float rX = 960;
                            // Moves the label left to x 800 when the newest segment is under 8
                            // pixels tall.
                            if (p.mrPreviousTimes[nActualSlot] * mrScale < 8)
                            {
                                rX = 800; //Let's not let this run out the edge.
                            }

                            // A black copy offset by two pixels in each direction gives the
                            // coloured label a drop shadow.
                            mSpriteBatch.DrawString(lFont, p.mName, new Vector2(rX, p.mrAverageY) + Vector2.One + Vector2.One, Color.Black, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                            mSpriteBatch.DrawString(lFont, p.mName, new Vector2(rX, p.mrAverageY), p.mCol, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                        }
                    }
                }

                vals = mRenderItems.Values;
                foreach (ProfileItem p in vals)
                {
                    float rHeight = p.mrPreviousTimes[nActualSlot] * mrScale;
                    lRect.Y = (int)rY;
                    lRect.Height = (int)rHeight;
                    rY += rHeight;

                    if (lRect.Height > mnMinHeight)
                    {
                        if (lTex != null)
                        {
                            mSpriteBatch.Draw(lTex, lRect, p.mCol);
                        }

                        if (i < 100)
                        {
                            p.mrAverageY = 0;
                        }
                        else
                        {
                            p.mrAverageY += rY - rHeight;
                        }


                        if (i == 1279)
                        {
                            p.mrAverageY /= 1180; //Full-valued average

                            mSpriteBatch.DrawString(lFont, p.mName, new Vector2(960, p.mrAverageY) + Vector2.One + Vector2.One, Color.Black, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                            mSpriteBatch.DrawString(lFont, p.mName, new Vector2(960, p.mrAverageY), p.mCol, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                        }
                    }
                }


                // The self times go at the bottom of the stack, after the named items.
                float rHeight2 = mrPreviousUpdateTimes[nActualSlot] * mrScale;
                lRect.Y = (int)rY;
                lRect.Height = (int)rHeight2;
                rY += rHeight2;

                if (lTex != null)
                {
                    mSpriteBatch.Draw(lTex, lRect, Color.Red);
                }

                rHeight2 = mrPreviousRenderTimes[nActualSlot] * mrScale;
                lRect.Y = (int)rY;
                lRect.Height = (int)rHeight2;
                rY += rHeight2;

                if (lTex != null)
                {
                    mSpriteBatch.Draw(lTex, lRect, Color.RoyalBlue);
                }


            }

            mSpriteBatch.End();
        }

        /// <summary>
        /// Draws the full point graph with 24-pixel marks for update self time, physics and render
        /// self time, small dots for each named item, and a total that includes the named items; a
        /// second pass then labels each named item at the current slot. Also sets mbSlowFrame.
        /// </summary>
        public void Render(Texture2D lTex, SpriteFont lFont)
        {
            // Cleared before the release-mode check, so in release mode it always stays false.
            mbSlowFrame = false;

            if (mbReleaseMode)
            {
                return;
            }

            if (lTex == null)
            {
                return;
            }

            if (lFont == null)
            {
                return;
            }

            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);

            int nStart = 0;
            int nEnd = mnNumSamples;
            

            if (mbRollingSamples)
            {
                nStart = NumUpdates % mnNumSamples - mnRollingSamples;
                if (nStart < 0)
                {
                    nStart = 0;
                }

                nEnd = NumUpdates % mnNumSamples;
            }

            for (int i = nStart; i < nEnd; i += mnDetail)
            {
                //Drawing things from the back, first
                Rectangle lRect = new Rectangle(0, 0, 8, 8);
                lRect.X = (int)(i * (1280f / mnNumSamples));

                //UPDATE
                lRect.Y = (int)(mrPreviousUpdateTimes[i] * mrScale);
                Color lCol = Color.Green;
                lRect.Width = 24;
                lRect.Height = 24;
                // Only reachable when rolling mode is off, since rolling mode stops the loop
                // before the current slot.
                if (i == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                }

                // The column just before the current slot is enlarged by 8 pixels on each side and
                // labelled.
                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    lRect.X -= 8;
                    lRect.Y -= 8;
                    lRect.Width += 16;
                    lRect.Height += 16;
                    mSpriteBatch.DrawString(lFont, "---------Update", new Vector2(lRect.X + 96, lRect.Y), Color.Orange, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }

                mSpriteBatch.Draw(lTex, lRect, lCol);

                //PHYSICS
                lRect.Y = (int)(mrPreviousPhysicsTimes[i] * mrScale);
                lCol = Color.Orange;
                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    lRect.X -= 8;
                    lRect.Y -= 8;
                    lRect.Width += 16;
                    lRect.Height += 16;
                    mSpriteBatch.DrawString(lFont, "---Physics", new Vector2(lRect.X + 32, lRect.Y), Color.Orange, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
                }

                mSpriteBatch.Draw(lTex, lRect, lCol);

                //Render
                lRect.Y = (int)(mrPreviousRenderTimes[i] * mrScale);

                lCol = Color.Cyan;
                if (i == NumUpdates % mnNumSamples)
                {
                    lCol = Color.White;
                    lRect.Y -= 8;
                }

                mSpriteBatch.Draw(lTex, lRect, lCol);

                //Total
                float rMaxTime = mrPreviousUpdateTimes[i] + mrPreviousRenderTimes[i] + mrPreviousPhysicsTimes[i];
                Dictionary<string, ProfileItem>.ValueCollection vals = mUpdateItems.Values;
                foreach (ProfileItem p in vals)
                {
                    rMaxTime += p.mrPreviousTimes[i];

                    // Each named item gets an 8-pixel dot at its own time while also adding to the
                    // total.
                    lRect.Width = 8;
                    lRect.Height = 8;
                    lRect.Y = (int)(p.mrPreviousTimes[i] * mrScale);
                    mSpriteBatch.Draw(lTex, lRect, p.mCol);
                }

                vals = mRenderItems.Values;
                foreach (ProfileItem p in vals)
                {
                    rMaxTime += p.mrPreviousTimes[i];
                   
                    lRect.Width = 8;
                    lRect.Height = 8;
                    lRect.Y = (int)(p.mrPreviousTimes[i] * mrScale);
                    mSpriteBatch.Draw(lTex, lRect, p.mCol);
                }



                // With mrScale 700, a total of 1.1 frames lands at y 770, and at 762 after the
                // label offset.
                rMaxTime *= mrScale;
                lRect.Y = (int)rMaxTime;

                if (i + 1 == NumUpdates % mnNumSamples)
                {
                    lRect.Y -= 8;
                    mSpriteBatch.DrawString(lFont, "---TOTAL", new Vector2(lRect.X + 32, lRect.Y), Color.Purple, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);

                    // Flags a slow frame when the newest total mark lands below y 720; after the
                    // 8-pixel offset, that needs a raw position above 728, about 1.04 frames at
                    // mrScale 700.
                    if (lRect.Y > 720)
                    {
                        mbSlowFrame = true;
                    }
                }

                mSpriteBatch.Draw(lTex, lRect, Color.Purple);
                

                if (i % 16 == 0)
                {
                    Rectangle lRect2 = new Rectangle((int)(i * (1280f / mnNumSamples)), (int)mrScale, 16, 16);
                    mSpriteBatch.Draw(lTex, lRect2, Color.Red);
                }


            }
            mSpriteBatch.End();

            //And the second pass

            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // A second pass with alpha blending writes each named item's name at the current
            // slot's column, at that item's height.
            int nActualSlot = NumUpdates % mnNumSamples;
            Dictionary<string, ProfileItem>.ValueCollection vals2 = mUpdateItems.Values;
            foreach (ProfileItem p in vals2)
            {
                Vector2 lPos = Vector2.Zero;
                lPos.X = (int)(nActualSlot * (1280f / mnNumSamples));
                lPos.Y = (int)(p.mrPreviousTimes[nActualSlot] * mrScale);

                mSpriteBatch.DrawString(lFont, p.mName, lPos, p.mCol, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
            }

            vals2 = mRenderItems.Values;
            foreach (ProfileItem p in vals2)
            {
                Vector2 lPos = Vector2.Zero;
                lPos.X = (int)(nActualSlot * (1280f / mnNumSamples));
                lPos.Y = (int)(p.mrPreviousTimes[nActualSlot] * mrScale);

                mSpriteBatch.DrawString(lFont, p.mName, lPos, p.mCol, 0.0F, Vector2.Zero, 0.5F, SpriteEffects.None, 0.5F);
            }

            mSpriteBatch.End();
        }

        /// <summary>
        /// Disposes the sprite batch handed to the constructor and drops the dictionaries and
        /// stopwatches; afterwards, outside release mode, any call that reaches them throws
        /// NullReferenceException.
        /// </summary>
        public void CleanUp()
        {
            mSpriteBatch.Dispose();
            mRenderItems = null;
            mUpdateItems = null;
            mTotalPhysicsTime = null;
            mTotalRenderTime = null;
            mTotalUpdateTime = null;
        }
        #endregion

    }
}
