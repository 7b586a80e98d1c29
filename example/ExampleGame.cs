/*
 * Runs a 1280×720 demo: LoadContent builds a menu, a high-score table, a tile level, a 2D particle
 * system and a 3D fountain, and Update and Draw then route input and drawing by mScreen. Menu
 * buttons set mScreen, and B on any other screen sets it back to Menu and enables the menu again.
 * Pressed and Held read the pad that the menu marks as active, so every screen follows whichever
 * pad drove the menu. PerfMon brackets each Update and each Draw, and the chosen profiler view is
 * drawn last, over everything else.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNACommon;
using Buttons = XNACommon.XNAInputController.XNAInputData.InputDataButtons;

namespace XNACommonExample
{
    /// <summary>
    /// A short game joining the parts of XNACommon: a main menu, the profiler, high scores, a Mappy level and particles.
    /// </summary>
    public class ExampleGame : Game
    {
        /// <summary>
        /// Menu has no content of its own; Draw puts the content of the other three under
        /// mMenu.Draw, which it calls on every screen.
        /// </summary>
        private enum eScreen
        {
            Menu,
            HighScores,
            Level,
            Particles
        }

        private GraphicsDeviceManager mGraphics;
        private SpriteBatch mSpriteBatch;
        private SpriteFont mFont;
        private Texture2D mPixel;
        private XNAInputController mInputController;
        private Menu mMenu;
        private InfoButton mInfoButton;
        private PerfMon mPerfMon;
        /// <summary>
        /// Profiler view chosen in the menu: 0 draws nothing, 1 the graph, 2 the minimal view and 3
        /// the stacked one.
        /// </summary>
        private int mnProfilerView;
        private bool mbRumble;
        private eScreen mScreen = eScreen.Menu;

        private HighScores mHighScores;
        /// <summary>
        /// Score that A adds on the high-score screen; Up and Down move it in steps of 100, never
        /// below 100.
        /// </summary>
        private int mnNewScore = 100;
        /// <summary>
        /// Player number, 1 to 4, used as "Player N" in added scores.
        /// </summary>
        private int mnPlayer = 1;
        /// <summary>
        /// Table text last sent to save, one "name  score" line per entry; Update compares against
        /// it to spot changes, and Draw shows it.
        /// </summary>
        private string mSavedScores = "";

        private XNAMappyLoader mLevel;
        private XNAMappyRenderer mLevelRenderer;
        /// <summary>
        /// Top-left pixel of the level view, kept between zero and the map size less the screen
        /// size.
        /// </summary>
        private Vector2 mLevelScroll;

        private PG2DParticleSystem mParticles;
        private Texture2D mParticleTexture;
        private PGParticleSystem mFountain;
        private XNARenderProperties mCamera;

        public ExampleGame()
        {
            mGraphics = new GraphicsDeviceManager(this);
            // The same 1280×720 is also passed by number to PerfMon, the menu and the level clamp,
            // so they have to change with it.
            mGraphics.PreferredBackBufferWidth = 1280;
            mGraphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            XNALog.Init("XNACommon example");
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mFont = Content.Load<SpriteFont>("Font");
            mPixel = new Texture2D(GraphicsDevice, 1, 1);
            mPixel.SetData(new Color[] { Color.White });
            // A 64×64 disc: pixel i lies at (i % 64, i / 64) and is white within 32 of the centre
            // (31.5, 31.5); (0, 0) is 44.5 away and stays transparent, while (0, 31) is 31.5 away
            // and turns white. It is the image of both the info button and the particles.
            Texture2D lDot = new Texture2D(GraphicsDevice, 64, 64);
            Color[] laDot = new Color[64 * 64];
            for (int i = 0; i < laDot.Length; i++)
                laDot[i] = Vector2.Distance(new Vector2(i % 64, i / 64), new Vector2(31.5f)) < 32 ? Color.White : Color.Transparent;
            lDot.SetData(laDot);

            mInputController = new XNAInputController();
            mPerfMon = new PerfMon(mSpriteBatch, 1280, 1);
            mInfoButton = new InfoButton(mFont, mSpriteBatch, lDot, "Arrows move, A chooses, Z goes back", new Vector2(40, 690));
            mInfoButton.mActive = true;

            mMenu = new Menu(mSpriteBatch, mInputController, GraphicsDevice, "XNACommon", mFont, false, 1280, 720);
            // Draw reads the chosen value as an index into the four names added below, in that
            // order.
            MenuStringSelectItem lProfiler = new MenuStringSelectItem(mMenu, "Profiler", true, lnValue => { mnProfilerView = lnValue; Log("Profiler " + lnValue); });
            foreach (string lView in new string[] { "Off", "Graph", "Minimal", "Stacked" })
                lProfiler.addString(lView);
            mMenu.AddItem(lProfiler);
            // A value of 0 turns rumble on, and any other value turns it off.
            mMenu.AddNewOnOffItem(lnValue => { mbRumble = lnValue == 0; Log("Rumble " + mbRumble); }, "Rumble");
            AddScreenButton("High scores", eScreen.HighScores);
            AddScreenButton("Level", eScreen.Level);
            AddScreenButton("Particles", eScreen.Particles);
            MenuButton lQuit = new MenuButton(mMenu, "Quit", false, Quit);
            lQuit.mFadeBeforeCallback = true;
            mMenu.AddItem(lQuit);
            // Back on the main menu fades to black over the menu's own fade duration, then quits.
            mMenu.mBackPressedCallback = () => mMenu.FadeToBlack(mMenu.mFadeToBlackDuration, Quit);
            mMenu.enable(true);

            mHighScores = new HighScores(this, "XNACommonExample", 1);
            // Disk access is allowed before requestLoad, as the tests also do before loading or
            // saving.
            mHighScores.mbSafeToAccessDisk = true;
            mHighScores.requestLoad();

            mLevel = new XNAMappyLoader();
            mLevel.Load(Path.Combine(AppContext.BaseDirectory, "Content", "level"), 2, 1);
            mLevelRenderer = new XNAMappyRenderer();
            mLevelRenderer.Init(mLevel, mSpriteBatch, Texture2D.FromFile(GraphicsDevice, Path.Combine(AppContext.BaseDirectory, "Content", "tiles.png")));

            // One aspect ratio goes to both particle systems and the camera, so all three work
            // from the same screen shape.
            float lrAspect = GraphicsDevice.Viewport.AspectRatio;
            mParticles = new PG2DParticleSystem();
            mParticles.InitWithThreading(this, lrAspect, Content, mSpriteBatch, 1024, "Particles");
            mParticleTexture = lDot;
            mFountain = new PGParticleSystem();
            mFountain.Init(lrAspect, Content);
            mFountain.Load();
            mCamera = new XNARenderProperties(lrAspect, Content, mGraphics);
            mCamera.CentreModel(mFountain.maModels[0]);
            mCamera.SetCameraPos(new Vector3(0, 25, 70));
            mCamera.SetCameraTarget(new Vector3(0, 8, 0));
        }

        /// <summary>
        /// Adds a button that switches to lScreen and is flagged to disable the menu on select; the
        /// B handling in Update enables the menu again on return.
        /// </summary>
        private void AddScreenButton(string lTitle, eScreen lScreen)
        {
            MenuButton lButton = new MenuButton(mMenu, lTitle, false, () => { mScreen = lScreen; Log(lTitle); });
            lButton.mDisableParentMenuOnSelect = true;
            mMenu.AddItem(lButton);
        }

        private void Log(string lMessage)
        {
            XNALog.debug(lMessage);
            XNALog.debug();
        }

        private void Quit()
        {
            Log("Quit");
            Exit();
        }

        /// <summary>
        /// True only on the frame the button goes down, on the pad the menu holds as active.
        /// </summary>
        private bool Pressed(Buttons lButton)
        {
            return mInputController.wasButtonPressed(lButton, (int)mMenu.mActivePadIndex);
        }

        /// <summary>
        /// Unlike Pressed, this stays true on every frame the button is down, so scrolling
        /// continues for as long as a direction is held.
        /// </summary>
        private bool Held(Buttons lButton)
        {
            return mInputController.wasButtonHeld(lButton, (int)mMenu.mActivePadIndex, 0);
        }

        protected override void Update(GameTime gameTime)
        {
            // Seconds since the last frame; scrolling, the menu, the info button and the particles
            // are all stepped by it.
            float lrStep = (float)gameTime.ElapsedGameTime.TotalSeconds;
            mPerfMon.StartUpdate();
            mPerfMon.StartSubUpdate("Input", Color.Yellow);
            mInputController.Update(lrStep);
            mPerfMon.StopSubUpdate("Input");

            // Each A press rumbles the active pad, but only while rumble is on and the menu is
            // enabled.
            if (mbRumble && mMenu.mEnabled && Pressed(Buttons.BUTTON_A))
                mInputController.RumblePad((int)mMenu.mActivePadIndex, 0.3f, 0.5f, 0.5f);

            // a screen chosen this frame starts next frame, so the A that chose it is not taken twice
            eScreen lScreen = mScreen;
            mMenu.Update(lrStep);
            mInfoButton.Update(lrStep);
            if (lScreen == eScreen.HighScores)
                UpdateHighScores();
            else if (lScreen == eScreen.Level)
            {
                // Each held direction adds or subtracts one, so opposite presses cancel; at 400
                // pixels a second, a 1/60 s frame moves about 6.7 pixels.
                mLevelScroll += new Vector2((Held(Buttons.DPAD_RIGHT) ? 1 : 0) - (Held(Buttons.DPAD_LEFT) ? 1 : 0),
                                            (Held(Buttons.DPAD_DOWN) ? 1 : 0) - (Held(Buttons.DPAD_UP) ? 1 : 0)) * 400 * lrStep;
                // The far limit is the map's pixel size less the screen size: a map of 100 tiles
                // of 32 pixels across gives 3200 − 1280 = 1920.
                mLevelScroll = Vector2.Clamp(mLevelScroll, Vector2.Zero, new Vector2(mLevel.GetMapX() * mLevel.GetTileX() - 1280, mLevel.GetMapY() * mLevel.GetTileY() - 720));
            }
            else if (lScreen == eScreen.Particles)
                UpdateParticles(gameTime, lrStep);

            // The menu is enabled only after its Update has run, so this same B press does not
            // reach the menu in this frame.
            if (lScreen != eScreen.Menu && Pressed(Buttons.BUTTON_B))
            {
                mScreen = eScreen.Menu;
                mMenu.enable(true);
            }

            // the scores are saved when they change
            string lScores = "";
            // While a load is pending no save is requested; once a load brings in entries, the
            // text differs from mSavedScores and one save follows, which also refreshes the text
            // that Draw shows.
            for (int i = 0; i < mHighScores.getNumHighScores(0); i++)
                lScores += mHighScores.getHighScore(i, 0).Name + "  " + mHighScores.getHighScore(i, 0).Score + "\n";
            if (lScores != mSavedScores && !mHighScores.mLoadRequested)
            {
                mHighScores.requestSave();
                mSavedScores = lScores;
            }

            base.Update(gameTime);
            mPerfMon.EndUpdate();
        }

        private void UpdateHighScores()
        {
            if (Pressed(Buttons.DPAD_UP))
                mnNewScore += 100;
            if (Pressed(Buttons.DPAD_DOWN) && mnNewScore > 100)
                mnNewScore -= 100;
            // Right cycles 1→2→3→4→1; Left's (n + 2) % 4 + 1 goes the other way, so 1 gives 3 % 4
            // + 1 = 4 and 2 gives 4 % 4 + 1 = 1.
            if (Pressed(Buttons.DPAD_RIGHT))
                mnPlayer = mnPlayer % 4 + 1;
            if (Pressed(Buttons.DPAD_LEFT))
                mnPlayer = (mnPlayer + 2) % 4 + 1;
            if (Pressed(Buttons.BUTTON_A))
            {
                // Goes into table 0, the only table this game creates and shows.
                mHighScores.AddHighScore("Player " + mnPlayer, mnNewScore, 0);
                Log("Added " + mnNewScore + " for Player " + mnPlayer);
            }
        }

        private void UpdateParticles(GameTime gameTime, float lrStep)
        {
            // Bursts start from this point, and the X force pushes out from it too.
            Vector2 lCentre = new Vector2(640, 300);
            if (Pressed(Buttons.BUTTON_A))
            {
                Random lRand = new Random();
                // Each A press adds 40 × 3 = 120 particles: a plain one, an expanding one at 0.3
                // of the momentum, and a directional expanding one.
                for (int i = 0; i < 40; i++)
                {
                    // Each component is drawn from [−0.5, 0.5) and scaled by 600, so it lies in
                    // [−300, 300).
                    Vector2 lMomentum = new Vector2((float)lRand.NextDouble() - 0.5f, (float)lRand.NextDouble() - 0.5f) * 600;
                    mParticles.AddParticle(lCentre, lMomentum, mParticleTexture, true, true, 0.2f, 2, new Vector4(1, 0.6f, 0.2f, 1));
                    mParticles.AddExpandingParticle(new Vector3(lCentre, 0), new Vector3(lMomentum * 0.3f, 0), mParticleTexture, false, true, 0.1f, 1.5f, new Vector4(1, 0.2f, 0.1f, 1), 0.5f, 0.8f, 0.5f);
                    mParticles.AddDirectionalExpandingParticle(new Vector3(lCentre, 0), new Vector3(lMomentum, 0), mParticleTexture, false, false, 0.1f, 1, new Vector4(0.3f, 0.6f, 1, 1), 0.5f, 0.3f, 0.1f);
                }
            }
            if (Pressed(Buttons.BUTTON_X))
                mParticles.addRandomExpandingForceToAllParticles(200, 500, lCentre);
            mParticles.UpdateAsync(lrStep);

            // The view is refreshed before the fountain reads the camera's position and target.
            mCamera.UpdateViewAndProjection();
            mFountain.Update(gameTime, mCamera.mCurrCameraPos, mCamera.mCurrCameraTarget);
        }

        protected override void Draw(GameTime gameTime)
        {
            mPerfMon.StartRender();
            GraphicsDevice.Clear(Color.CornflowerBlue);

            if (mScreen == eScreen.HighScores)
            {
                mSpriteBatch.Begin();
                string lText = "High scores (Up/Down score, Left/Right player, A adds)\n\nNew: Player " + mnPlayer + "  " + mnNewScore + "\n\n" + mSavedScores;
                mSpriteBatch.DrawString(mFont, lText, new Vector2(320, 80), Color.White);
                mSpriteBatch.End();
            }
            else if (mScreen == eScreen.Level)
            {
                mLevelRenderer.RenderAll((int)mLevelScroll.X, (int)mLevelScroll.Y);
            }
            else if (mScreen == eScreen.Particles)
            {
                // SpriteBatch leaves the device with depth testing off and alpha blending on, so
                // depth and opaque blending are restored before the 3D fountain is drawn.
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                GraphicsDevice.BlendState = BlendState.Opaque;
                mFountain.Render();
                // Particles are drawn additively over the fountain and skipped when none are in
                // use.
                if (mParticles.getNumUsedParticles() > 0)
                    mParticles.Render(BlendState.Additive, SpriteSortMode.Deferred, 1, Vector2.Zero);
            }

            // The menu and the info button come after the screen's content, so they sit on top of
            // it.
            mMenu.Draw();
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            mInfoButton.Render();
            mSpriteBatch.End();

            // Profiler output is drawn last, so it overlays everything, the menu included.
            if (mnProfilerView == 1)
                mPerfMon.Render(mPixel, mFont);
            else if (mnProfilerView == 2)
                mPerfMon.RenderMinimal(mPixel, mFont);
            else if (mnProfilerView == 3)
                mPerfMon.RenderStacked(mPixel, mFont);

            base.Draw(gameTime);
            mPerfMon.EndRender();
        }

        /// <summary>
        /// Runs the game until it exits, disposes it, then closes the log that LoadContent opened.
        /// </summary>
        public static void Main()
        {
            using (ExampleGame lGame = new ExampleGame())
                lGame.Run();
            XNALog.Close();
        }
    }
}
