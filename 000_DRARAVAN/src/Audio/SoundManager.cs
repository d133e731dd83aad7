using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// Plays the cues of one XACT project (global settings, wave bank and sound bank named alike
    /// in the content folder). It may be loaded and played from the loading thread while the game
    /// thread updates it, so every call takes a lock.
    /// </summary>
    public class SoundManager
    {
        private static SoundManager _instance = new SoundManager();

        private object _lock = new object();
        private AudioEngine _engine;
        private WaveBank _waveBank;
        private SoundBank _soundBank;

        public static SoundManager Instance { get { return _instance; } }

        /// <summary>
        /// Opens name.xgs, name.xwb and name.xsb from the content folder.
        /// </summary>
        public void Load(string name)
        {
            // XACT files are opened through the title container, which takes only relative paths.
            string path = Path.Combine(TASGame.Instance == null ? "Content" : TASGame.Instance.Content.RootDirectory, name);
            lock (_lock)
            {
                _engine = new AudioEngine(path + ".xgs");
                _waveBank = new WaveBank(_engine, path + ".xwb");
                _soundBank = new SoundBank(_engine, path + ".xsb");
            }
        }

        public Cue PlayInstance(string name)
        {
            lock (_lock)
            {
                Cue cue = _soundBank.GetCue(name);
                cue.Play();
                return cue;
            }
        }

        public Cue PlayInstance(string name, AudioListener listener, AudioEmitter emitter)
        {
            lock (_lock)
            {
                Cue cue = _soundBank.GetCue(name);
                cue.Apply3D(listener, emitter);
                cue.Play();
                return cue;
            }
        }

        public void Update()
        {
            lock (_lock)
            {
                if (_engine != null)
                {
                    _engine.Update();
                }
            }
        }
    }
}
