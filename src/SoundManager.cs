using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BalloonCars
{
    /// <summary>
    /// XACT-backed audio component. The last constructed instance is published through the static
    /// instance field, so only one should exist at a time.
    /// </summary>
    class SoundManager : GameComponent
    {
        #region Variables

        // Instance
        public static SoundManager instance;

        // Services
        GameServiceContainer services;

        // XACT audio system
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        // Cue
        Cue cue;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the sound manager class
        /// </summary>
        /// <param name="game">Game object</param>
        /// <param name="serv">Services</param>
        public SoundManager(Game game, GameServiceContainer serv)
            : base(game)
        {
            instance = this;
            this.services = serv;
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Initialize method
        /// </summary>
        public override void Initialize()
        {
            // The engine must exist before either bank, because both banks are created against it.
            // These paths are relative to the working directory, not loaded through a
            // ContentManager.
            this.audioEngine = new AudioEngine(@"Content\Audio\ABC.xgs");

            this.waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            this.soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");

            base.Initialize();
        }

        /// <summary>
        /// Update method
        /// </summary>
        /// <param name="gameTime">Game timer</param>
        public override void Update(GameTime gameTime)
        {
            // The XACT engine has to be pumped every frame or cues stop advancing and finished
            // cues are not cleaned up.
            audioEngine.Update();

            base.Update(gameTime);
        }

        #endregion

        #region Sound methods

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="name">Name of the sound</param>
        /// <returns>Cue instance</returns>
        public Cue PlaySound(string name)
        {
            // A fresh cue is fetched on every call, because an XACT cue can only be played once.
            // The caller keeps the returned cue to stop, pause or resume it. The field only holds
            // the most recent one.
            this.cue = this.soundBank.GetCue(name);
            this.cue.Play();
            return this.cue;
        }

        /// <summary>
        /// Stop a sound
        /// </summary>
        /// <param name="cue">Cue instance</param>
        public void StopSound(Cue cue)
        {
            cue.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Pauses a sound
        /// </summary>
        /// <param name="cue">Cue instance</param>
        public void PauseSound(Cue cue)
        {
            // The state is checked first so that pausing a cue that is not playing does nothing.
            if (cue.IsPlaying)
            {
                cue.Pause();
            }
        }

        /// <summary>
        /// Resumes a sound
        /// </summary>
        /// <param name="cue">Cue instance</param>
        public void ResumeSound(Cue cue)
        {
            if (cue.IsPaused)
            {
                cue.Resume();
            }
        }

        /// <summary>
        /// Change the volume of a category
        /// </summary>
        /// <param name="catName">Name of the category</param>
        /// <param name="vol">Volume to change to</param>
        public void ChangeCategoryVolume(string catName, float vol)
        {
            AudioCategory category = audioEngine.GetCategory(catName);
            // Clamps the volume to the range 0 to 1. For example, 1.3 becomes 1 and -0.2 becomes
            // 0.
            if (vol > 1.0)
            {
                vol = 1.0f;
            }
            else if (vol < 0.0)
            {
                vol = 0.0f;
            }
            category.SetVolume(vol);
        }

        #endregion
    }
}
