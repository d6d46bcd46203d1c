/*
 * Loads an XACT audio engine with one wave bank and one sound bank from fixed Content paths, then
 * plays cues from the sound bank by name. One cue at a time is tracked as background music. Update
 * must be called regularly: it restarts that cue once it has stopped, which makes it loop, and it
 * advances the engine. Sound effects are separate cues handed back to the caller and not tracked
 * here.
 */
using Microsoft.Xna.Framework.Audio;

namespace FighterGame
{
    public class AudioMaster
    {
        private AudioEngine engine;
        private WaveBank waveBank;
        private SoundBank soundBank;

        /// <summary>
        /// 現在鳴っているBGM
        /// </summary>
        public Cue bgm;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AudioMaster()
        {
            // FromFileを使う場合でもContentパスは調整しないと動かない
            engine = new AudioEngine("Content\\audio.xgs");
            waveBank = new WaveBank(engine, "Content\\Wave Bank.xwb");
            soundBank = new SoundBank(engine, "Content\\Sound Bank.xsb");
        }

        /// <summary>
        /// オーディオ関連の状態を更新する
        /// </summary>
        public void Update()
        {
            //BGM終了したら再生
            if (bgm != null)
            {
                if (bgm.IsStopped)
                {
                    // An XNA cue cannot be played again after it has stopped, so a fresh cue with
                    // the same name is fetched and started.
                    bgm = soundBank.GetCue(bgm.Name);
                    bgm.Play();
                }
            }

            engine.Update();
        }

        /// <summary>
        /// BGMを流す
        /// </summary>
        public void PlayBGM(string name)
        {
            // Any cue already tracked is stopped first, so only one background cue is kept at a
            // time.
            StopBGM();
            bgm = soundBank.GetCue(name);
            bgm.Play();
        }

        /// <summary>
        /// BGMを止める
        /// </summary>
        public void StopBGM()
        {

            if (bgm != null)
            {
                // AsAuthored ends the cue using its authored stop behaviour, and clearing bgm
                // keeps Update from restarting it.
                bgm.Stop(AudioStopOptions.AsAuthored);
                bgm = null;
            }
        }

        /// <summary>
        /// SEを鳴らす
        /// </summary>
        public Cue PlaySE(string name)
        {
            Cue seCue = soundBank.GetCue(name);
            seCue.Play();
            return seCue;
        }

    }
}
