using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

namespace XNACommon
{
	//VERSION 1.2 updated for XNA 4.0 compatibility
	public class PG2DParticleSystem
	{
		//Threaded update
		//For those of us with lots of CPUs...
		//Force a particle system to be with a given Thread. Useful for our own sanity and our game engines.
		public int mnThreadAffinity = 3;

		//These will get/can get closer but the xml doesnt have it yet
		public int V_NUM_PARTICLES = 1024;

		public bool mTestPrimaryCamera = true;
		public float mCurrentViewportWidth = 1280f;
		public float mCurrentViewportHeight = 720f;

		float mAspectRatio;

		ContentManager mContent;

		/// <summary>
		/// Set by GetFreeParticleSlot to the particle it most recently handed out.
		/// </summary>
		public PG2DParticle mLastParticle; //For raw manipulation of properties, code normally shouldn't use this

		public PG2DParticle[] maParticle;

		/// <summary>
		/// Rebuilt on every Update. Only the first mnNumRenderParts entries of maRenderIndices are
		/// valid; entries past that are left over from earlier passes.
		/// </summary>
		public int mnNumRenderParts; //How many particles are we ACTUALLY drawing, as maParticle array can be highly fragmented

		public int[] maRenderIndices; //for finding which particles we're actually drawing

		/// <summary>
		/// Holds the inactive particles. Init fills it with the whole pool, Update gives
		/// deactivated particles back under a lock, and GetFreeParticleSlot takes from it under the
		/// same lock.
		/// </summary>
		public Queue<PG2DParticle> mFreeParticles;

		Random mRand;

		SpriteBatch mSpriteBatch;

		XNAUVCoord mCoord;

		public Vector2 mCamPos;
		public Vector2 mSecondaryCamPos;
		public bool mTestSecondaryCamera;
		Vector2 mCamMove;

		int mnUpdates = 0;

		public int mnActiveParticles = 0;
		public int mnPeakParticles = 0;
		public int mnLastPart;

        public int mnMaxTextures = 99;

        public List<Texture2D> mTexturesUsed;
        public int mnMostTexturesused = -1;
        public int mnTexturedUsed = -1;
        public int mnTexturesUsed = 0;
       

		public int mnCurrentUpdatingParticle = 0;

		/// <summary>
		/// When true, HoldUntilProcessingHasFinished records the contention but returns without
		/// waiting, so rendering can read particles while the thread is still updating them.
		/// </summary>
		public bool mbNeverHold = false;
		public bool mbHadToWait;
		public int mnHowFarThroughWeWereWhenWeStartedToWait;

		public SpriteSortMode mSortMode;

		//Multithreaded update
		
		// the time step used for the next threaded update
		volatile float mrThreadedUpdateTime; 
		
		// the thread in which we will loop to do the particle updates
		Thread thread; 
		
		// an event handle for the thread, used to kick it
		// off at the correct time and to restart it after the update is complete
		ManualResetEvent ewh; 

		// are we updating the particles right now? Or rendering them?
		public volatile bool mbUpdateIsProcessing;

		// should we quit and kill the thread?
		public bool mbQuit; 

		public string mThreadName;

		public void InitWithThreading(Game game, float lAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch, int ParticleCount, string ThreadName)
		{
			
			// Init must run before the thread starts, because the thread calls Update, which reads
			// the arrays and queue built here.
			Init(lAspectRatio, lContent, lSpriteBatch, ParticleCount);
			CreateUpdateThread(game, ThreadName);
		}


		public void Init(float lAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch, int ParticleCount)
		{
			// Cleared first so the hold below really waits for a running threaded update before
			// the arrays it uses are replaced.
			mbNeverHold = false;
			HoldUntilProcessingHasFinished();
			V_NUM_PARTICLES = ParticleCount;
			mnUpdates = 0;
			mCamMove = Vector2.Zero;

			mAspectRatio = lAspectRatio;
			mContent = lContent;

			maRenderIndices = new int[V_NUM_PARTICLES];

			maParticle = new PG2DParticle[V_NUM_PARTICLES];
			mFreeParticles = new Queue<PG2DParticle>();

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				maParticle[i] = new PG2DParticle();
				// Each particle records its own slot so a particle taken from the free queue maps
				// back to its index in maParticle.
				maParticle[i].mArrayIndex = i;
				mFreeParticles.Enqueue(maParticle[i]);
			}

			if (lSpriteBatch == null)
			{
				throw new Exception("Spritebatch can't be null for particle system!");
			}

			mRand = new Random();
			mSpriteBatch = lSpriteBatch;

			mCoord = new XNAUVCoord();

			mTexturesUsed = new List<Texture2D>();
		}

		// === Reports anomaly... ===
		public void RefillFreeQueue()
		{
			Console.WriteLine("Verifying and refilling free Queue");
			try
			{
				//Account for errors, but we MUST pause any updates immediately first!

				if (mbUpdateIsProcessing)
				{
					while (mbUpdateIsProcessing) { };
				}

				// The queue is rebuilt from the mbActive flags alone, so afterwards it holds each
				// inactive particle exactly once.
				mFreeParticles.Clear();

				for (int i = 0; i < V_NUM_PARTICLES; i++)
				{
					if (!maParticle[i].mbActive)
					{
						mFreeParticles.Enqueue(maParticle[i]);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error " + e.Message);
			}
		}

		// === Hard resets ===		
		public void reset()
		{
			// Particles that are already inactive are not queued again, so each particle enters
			// the queue at most once here.
			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				if (maParticle[i].mbActive)
				{
					maParticle[i].mbActive = false;
					mFreeParticles.Enqueue(maParticle[i]);
				}
			}
		}

		public int getNumUsedParticles()
		{
			// In-use count is capacity minus free, e.g. a pool of 1024 with 1000 queued gives 24.
			int lnCrashTest = V_NUM_PARTICLES - mFreeParticles.Count;
			if (lnCrashTest < -1)
			{
				Console.Write("!");
			}
			//don't forget it needs to be the number in use not total number in update!
			return V_NUM_PARTICLES - mFreeParticles.Count;
		}

		public void Load()
		{
			//not in use yet
		}

		// === The updater ===
		public void Update(float lrStep, Vector2 lCamPos)
		{

			// Rebuilt each pass from the textures of the active particles only, so it lists the
			// distinct textures in use this frame.
			mTexturesUsed.Clear();

			mnUpdates++;

			mCamPos = lCamPos;

			int lnRenderIndices = 0;

			//particle system active count
			mnActiveParticles = 0;

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{

				// Published so HoldUntilProcessingHasFinished can record how far this pass had got
				// when a wait began.
				mnCurrentUpdatingParticle = i;

				if (maParticle[i].mbActive)
				{

					if (!mTexturesUsed.Contains(maParticle[i].mSpriteTexture))
					{
						mTexturesUsed.Add(maParticle[i].mSpriteTexture);
					}

					mnActiveParticles++;
					//update current particle
					maParticle[i].Update(lrStep);

					// mCamMove is not cleared after use, so the offset set by MoveCam shifts every
					// active particle on every Update until it is changed.
					maParticle[i].mPos.X += mCamMove.X;
					maParticle[i].mPos.Y += mCamMove.Y;



					//transparency update
					float lrCurrentAlpha = maParticle[i].mrAlpha + maParticle[i].mrBaseAlpha;

					if (lrCurrentAlpha <= 0.0f)
					{
						maParticle[i].mbActive = false;
					}

					if (lrCurrentAlpha > 255f)
					{
						lrCurrentAlpha = 255f;
					}

					maParticle[i].mColor.W = lrCurrentAlpha / 255f;

					// Rebuilt every pass so Render draws with the alpha worked out above.
					maParticle[i].mDrawColor = new Color(maParticle[i].mColor);

					if (!maParticle[i].mbActive)
					{
						// the game thread takes free particles while the update thread gives them back
						lock (mFreeParticles)
						{
							// The queue never grows past the pool size.
							if (mFreeParticles.Count < V_NUM_PARTICLES)
							{
								mFreeParticles.Enqueue(maParticle[i]);
							}
						}
					}
					else //If it isn't active after the update, don't want it to render either
					{
						// Only particles still active after their update get a render index, so
						// Render walks a packed list instead of the whole pool.
						maRenderIndices[lnRenderIndices] = i;
						lnRenderIndices++;
					}
				}

			}

			mnTexturesUsed = mTexturesUsed.Count;
            

            if (mTexturesUsed.Count > mnTexturesUsed)
            {
                Console.WriteLine("Performance warning; using " + mTexturesUsed.Count + " different textures! Consider instantiating more particle systems.");
            }

            if(mnTexturesUsed > mnMostTexturesused)
            {
                mnMostTexturesused = mnTexturesUsed;
            }

            mnTexturedUsed = mTexturesUsed.Count;

            // More distinct textures than mnMaxTextures (99 unless changed) in one pass throws.
            if (mnTexturesUsed > mnMaxTextures)
            {
                throw new Exception("Too many textures!");
            }


			// Set after the loop so the count always matches the indices written in this pass.
			mnNumRenderParts = lnRenderIndices;

			if (mnNumRenderParts > mnPeakParticles)
			{
				mnPeakParticles = mnNumRenderParts;
			}

		}

		/// <summary>
		/// Pass Vector2.Zero to stop the per-update shift that Update applies to every active
		/// particle.
		/// </summary>
		public void MoveCam(Vector2 lCam)
		{
			mCamMove = lCam;
		}

		public int GetFreeParticleSlot()
		{
			lock (mFreeParticles)
			{
				if (mFreeParticles.Count > 0)
				{
					PG2DParticle lFreeParticle = mFreeParticles.Dequeue();
					if (lFreeParticle == null)
					{
						return 0;
					}

					mLastParticle = maParticle[lFreeParticle.mArrayIndex];
					// Counted at once because UpdateAsync only signals the thread while
					// mnActiveParticles > 0, and Update would otherwise recount it only on its
					// next pass.
					mnActiveParticles++;
					return lFreeParticle.mArrayIndex;
				}
			}
			// An empty queue returns slot 0, so the Add methods then activate particle 0 whether
			// it is in use or not.
			return 0;
		}

		/// <summary>
		/// Spins until the threaded update ends. mbHadToWait and the particle index record whether
		/// this call overlapped an update and how far that update had got.
		/// </summary>
		public void HoldUntilProcessingHasFinished()
		{

			mbHadToWait = false;

			if (mbUpdateIsProcessing)
			{

				mbHadToWait = true;
				mnHowFarThroughWeWereWhenWeStartedToWait = mnCurrentUpdatingParticle;

				if (mbNeverHold)
				{
					return;
				}

				while (mbUpdateIsProcessing) { }

			}
		}

		// === Rendering ===

        public void Render(BlendState lBlend, SpriteSortMode lSort, float lrScale, Vector2 lCamPos)
        {
            if (mSpriteBatch == null)
            {
                return;
            }
            

            // Only Update increments mnUpdates.
            if (mnUpdates == 0)
            {
                Console.WriteLine("Warning, Particle system rendering but has had no updates - did you forget to call update?");
            }


            // Waits so the render indices and count are not read while the update thread is
            // rewriting them.
            HoldUntilProcessingHasFinished();

            mCamPos = lCamPos;

            mSpriteBatch.Begin(lSort, lBlend);

            PG2DParticle lPart = null;

            Vector2 lPos = Vector2.Zero;
            bool lScreenTest = true;
            bool lFail = false;

            for (int i = 0; i < mnNumRenderParts; i++)
            {
                lPart = maParticle[maRenderIndices[i]];
                // Delayed particles stay active but are not drawn until mrDelay reaches zero.
                if (lPart.mrDelay > 0f)
                {
                    continue;
                }

                lScreenTest = true;
                lFail = false;
                if (lPart.mbActive && lPart.mbHadUpdate)
                {
                    float pX = lPart.mPos.X + mCamPos.X;
                    float pY = lPart.mPos.Y + mCamPos.Y;

                    //This is super important for optimisation and prevents us needing images for EVERYTHING.
                    //If we're off the screen then don't draw it
                    if (mTestPrimaryCamera)
                    {
                        // The cull margin is 512 pixels beyond each viewport edge, e.g. a
                        // 1280-wide view keeps X from -512 to 1792.
                        if (pX < -512f ||
                            pY < -512f ||
                            pX > mCurrentViewportWidth + 512f ||
                            pY > mCurrentViewportHeight + 512f)
                        {
                            lScreenTest = false;
                            // A particle that misses the primary camera but is inside the
                            // secondary one stays alive but is not drawn in this pass.
                            lFail = false; //go to second camera if it exists

                            if (mTestSecondaryCamera)
                            {

                                pX = lPart.mPos.X + mSecondaryCamPos.X;
                                pY = lPart.mPos.Y + mSecondaryCamPos.Y;
                                if (pX < -512f ||
                                    pY < -512f ||
                                    pX > mCurrentViewportWidth + 512f ||
                                    pY > mCurrentViewportHeight + 512f)
                                {
                                    lFail = true;

                                }

                            }
                            else
                            {
                                lFail = true;
                            }

                            //Test failed on both cameras
                            if (lFail)
                            {
                                // A particle outside every tested camera is deactivated and
                                // returned to the pool here, during rendering.
                                lPart.mbActive = false;
                                mFreeParticles.Enqueue(lPart);
                                continue;
                            }
                            
                        }

                    }

                    // With mTestPrimaryCamera off, lScreenTest stays true and every particle is
                    // drawn at the primary camera offset.
                    if (lScreenTest)
                    {
                        lPos.X = pX;
                        lPos.Y = pY;
                                                

                        mSpriteBatch.Draw(lPart.mSpriteTexture,
                        lPos,
                        lPart.mSourceRectangle,
                        lPart.mDrawColor,
                        lPart.mrRotation,
                        lPart.mSpriteTextureOrigin,
                        lPart.mrScale,
                        SpriteEffects.None,
                        0);
                       
                    }
                }
            }
            mSpriteBatch.End();
        }

        public void Render(BlendState lBlend, float lrScale, Vector2 lCamPos)
        {
            if (mSpriteBatch == null)
            {
                return;
            }

            HoldUntilProcessingHasFinished();

            mCamPos = lCamPos;

            mSpriteBatch.Begin(SpriteSortMode.Deferred, lBlend);

            // Camera and particle positions are both scaled before culling, e.g. position
            // (100,50), camera (20,20), scale 0.5 gives (60,35).
            mCamPos.X *= lrScale;
            mCamPos.Y *= lrScale;

            Vector2 lPos = Vector2.Zero;

            PG2DParticle lPart = null;

            for (int i = 0; i < mnNumRenderParts; i++)
            {
                lPart = maParticle[maRenderIndices[i]];
                if (lPart.mrDelay > 0f)
                {
                    continue;
                }

                if (lPart.mbActive && lPart.mbHadUpdate)
                {
                    lPos = new Vector2(lPart.mPos.X, lPart.mPos.Y);

                    lPos.X *= lrScale;
                    lPos.Y *= lrScale;
                    lPos += mCamPos;

                    //This is super important for optimisation and prevents us needing images for EVERYTHING.
                    //If we're off the screen then don't draw it
                    if (lPos.X < -512f ||
                        lPos.Y < -512f ||
                        lPos.X > mCurrentViewportWidth + 512f ||
                        lPos.Y > mCurrentViewportHeight + 512f)
                    {
                        //Remove it from the game if it is
                        lPart.mbActive = false;
                        // In this overload a particle outside the primary viewport is always
                        // freed; no secondary camera is tested.
                        mFreeParticles.Enqueue(lPart);
                        continue;
                    }
                    else
                    {
                        mSpriteBatch.Draw(lPart.mSpriteTexture,
                        lPos,
                        lPart.mSourceRectangle,
                        lPart.mDrawColor,
                        lPart.mrRotation,
                        lPart.mSpriteTextureOrigin,
                        lPart.mrScale * lrScale,
                        SpriteEffects.None,
                        0);

                    }  
                }
            }
            mSpriteBatch.End();
        }

		//prototype
		public int AddParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor)
		{
			int lpID = GetFreeParticleSlot();
			maParticle[lpID].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
			maParticle[lpID].mColor = lColor;

			mnLastPart = lpID;

			return lpID;
		}

		//proto
		public int AddParticle(Vector2 lPos, Vector2 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor)
		{
			int lpID = GetFreeParticleSlot();
			Vector3 llPos = new Vector3(lPos, 0);
			Vector3 llMom = new Vector3(lMom, 0);
			maParticle[lpID].Activate(llPos, llMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
			maParticle[lpID].mColor = lColor;

			mnLastPart = lpID;

			return lpID;
		}

		//fire of doom
		public int AddExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
		{
			int lpID = GetFreeParticleSlot();
			maParticle[lpID].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
			maParticle[lpID].mrScaleRate = lrScaleRate;
			maParticle[lpID].mrMaxScale = lrMaxScale;
			maParticle[lpID].mrFadeAfter = lrFadeAfter;
			maParticle[lpID].mColor = lColor;
			mnLastPart = lpID;
			return lpID;
		}
		//funky version which rotates based on direction
		public int AddDirectionalExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
		{
			//colors normalised!
			if (lColor.X > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}
			if (lColor.Y > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}
			if (lColor.Z > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}

			int lpID = GetFreeParticleSlot();
			maParticle[lpID].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
			maParticle[lpID].mrScaleRate = lrScaleRate;
			maParticle[lpID].mrMaxScale = lrMaxScale;
			maParticle[lpID].mrFadeAfter = lrFadeAfter;
			maParticle[lpID].mColor = lColor;
			maParticle[lpID].SetFaceDirOn();
			mnLastPart = lpID;
			return lpID;
		}

		//fire of doom
		public int AddDirectionalExpandingParticle(Vector2 lPos, Vector2 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate, float lrDelay)
		{

			//colors normalised!
			if (lColor.X > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}
			if (lColor.Y > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}
			if (lColor.Z > 2)
			{
				throw new Exception("Pass in colours in normalised 0-1 range!");
			}

			int lpID = GetFreeParticleSlot();
			maParticle[lpID].Activate(new Vector3(lPos, 0), new Vector3(lMom, 0), lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
			maParticle[lpID].mrScaleRate = lrScaleRate;
			maParticle[lpID].mrMaxScale = lrMaxScale;
			maParticle[lpID].mrFadeAfter = lrFadeAfter;
			maParticle[lpID].mColor = lColor;
			// Render skips the particle while mrDelay > 0.
			maParticle[lpID].mrDelay = lrDelay;
			maParticle[lpID].SetFaceDirOn();

			mnLastPart = lpID;
			return lpID;
		}



		public void addRandomForceToAllParticles(float minX, float maxX, float minY, float maxY)
		{

			PG2DParticle lP = null;

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				lP = maParticle[i];
				// only do something to the particle, if it's active
				if (!lP.mbActive) { continue; }

				// create a random force
				float rand1 = (float)(mRand.NextDouble());
				float rand2 = (float)(mRand.NextDouble());

				// NextDouble is in [0, 1), so X falls in [minX, maxX) and Y in [minY, maxY). The
				// existing momentum is replaced, not added to.
				Vector3 force = new Vector3(
				  minX + (maxX - minX) * rand1,
				  minY + (maxY - minY) * rand2, 0);

				// apply the new force
				lP.mMomentum = force;
				lP.mrFriction = 1f;
			}

		}

		public void ShrinkAllParticles(float lrRate)
		{
			PG2DParticle lP = null;

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				lP = maParticle[i];
				// only do something to the particle, if it's active
				if (!lP.mbActive) { continue; }

				lP.mrScaleRate = lrRate;
			}
		}

		public void addRandomExpandingForceToAllParticles(float minVel, float maxVel, Vector2 center)
		{
			PG2DParticle lP = null;

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				lP = maParticle[i];

				// only do something to the particle, if it's active
				if (!lP.mbActive) { continue; }

				// create a vector from the particle's location to the "center"
				Vector2 particlePos = new Vector2(lP.mPos.X, lP.mPos.Y);
				Vector2 d = particlePos - center;
				d.Normalize();

				// create a random speed
				float rand1 = (float)(mRand.NextDouble());
				float speed = minVel + (maxVel - minVel) * rand1;

				// create a new momentum where the particle would be pushed directly away
				// from the center of the emitter
				lP.mMomentum = new Vector3(d * speed, 1.0f);
				lP.mrFriction = 1f;
			}
		}
		public void addRandomExpandingGravityToAllParticles(float minVel, float maxVel, Vector2 center)
		{
			PG2DParticle lP = null;

			for (int i = 0; i < V_NUM_PARTICLES; i++)
			{
				lP = maParticle[i];
				// only do something to the particle, if it's active
				if (!lP.mbActive) { continue; }

				// create a vector from the particle's location to the "center"
				Vector2 particlePos = new Vector2(lP.mPos.X, lP.mPos.Y);
				Vector2 d = particlePos - center;
				d.Normalize();

				// create a random speed
				float rand1 = (float)(mRand.NextDouble());
				float speed = minVel + (maxVel - minVel) * rand1;

				// create a new momentum where the particle would be pushed directly away
				// from the center of the emitter
				lP.mGravityDir = new Vector3(d * speed, 1.0f);
				lP.mbGravity = true;
				lP.mrFriction = 1f;

			}
		}


		// === MULTITHREADED UPDATING ===


		// Creates the update thread and hooks it up to the game's exit
		public void CreateUpdateThread(Game game, string lThreadName)
		{
			mThreadName = lThreadName;
			mbQuit = false;
			// A second call returns here while the existing thread keeps running, though
			// mThreadName and mbQuit have already been reassigned.
			if (ewh == null)
			{
				ewh = new ManualResetEvent(false);
			}
			else
			{
				return; //guard against starting this multiple times for multiple systems, this is intentional behaviour but we shouldn't restart
			}

			if (thread == null)
			{
				thread = new Thread(UpdateKickThread);
				// A background thread does not keep the process alive on exit.
				thread.IsBackground = true;

				game.Exiting += new EventHandler<ExitingEventArgs>(delegate(object sender, ExitingEventArgs e)
				{
					if (thread != null)
					{
						// mbQuit must be set before the signal so the woken thread runs one last
						// pass and then leaves the loop.
						mbQuit = true;
						ewh.Set();
					}
				});
				thread.Start();
			}
			else
			{
				throw new Exception("Thread leak??");
			}
		}

		// Call this everytime through Game.Update
		public void UpdateAsync(float lrTimeStep)
		{

			// A frame whose previous update has not finished is skipped. The warning prints only
			// when mnUpdates is a multiple of 60.
			if (mbUpdateIsProcessing)
			{
				if (mnUpdates % 60 == 0)
				{
					Console.WriteLine("Warning, attempting to restart already active particles. Consider more particle systems with less in them!");
				}
				return;
			}

			if (thread == null)
			{
				throw new Exception("You cannot use multithreaded particles unless you invoke InitWithThreading!");
			}

			// Stored before the signal so the thread reads this frame's step.
			mrThreadedUpdateTime = lrTimeStep;

			// With nothing active the thread is not woken, so Update does not run and
			// mnActiveParticles stays 0 until GetFreeParticleSlot raises it.
			if (mnActiveParticles > 0)
			{
				// processing from here on, so that a Render straight after this waits for the update
				// (not once the game has exited, as the update thread has ended then)
				mbUpdateIsProcessing = !mbQuit;
				ewh.Set();
			}
		}

		// thread function
		void UpdateKickThread()
		{
            int[] procs = new int[1];
            procs[0] = mnThreadAffinity;
            // Pins the update thread to the processor given by mnThreadAffinity, 3 unless changed
            // before the thread starts.
            thread.SetProcessorAffinity(procs);


            //XNA4 IOS Patch - compatibility thread mod
			thread.Name = mThreadName;

			do
			{
				// block until we get a signal to update for one frame
				// when we return from this, automatically switch the event off
				// again so that the next call doesn't do the work twice
				ewh.WaitOne();
				mbUpdateIsProcessing = true;
				// update for one frame
				Update(mrThreadedUpdateTime, mCamPos);
				// mark that we have completed the frame, before the next UpdateAsync can signal again
				ewh.Reset();
				mbUpdateIsProcessing = false;
			}
			while (!mbQuit);

		}
	}
}
