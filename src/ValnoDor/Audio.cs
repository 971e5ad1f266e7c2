/*
 * Unity component that plays sound effects, voice lines and music and applies the volume levels
 * stored in Settings. Each sound effect goes to the first idle source in the Sources pool, and the
 * sound is dropped when every source is busy. Voice lines share one dedicated source, and a repeat
 * of the sound already playing is ignored. BuiltInSounds names map to clips assigned in the
 * inspector, and a random clip is picked where a sound has several. Music is paused at zero volume
 * and started again when the volume rises above zero.
 */
using System;
using static ValnoDor.Kitty;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ValnoDor
{
    public class Audio : MonoBehaviour
    {
        public enum BuiltInSounds
        {
            CraftJobCompletion,
            PrestigeTransition,
            OfflineProgress,
            StartProgress,
            PauseProgress,
            ClickKitty,
            Talk,
            GachaPull,
            GachaReveal,
            Next,
            GachaItem,
            Toast,
            UpgradeJob,
        }

        /// <summary>
        /// Pool for one-shot effects; its size caps how many effects can overlap.
        /// </summary>
        public AudioSource[] Sources;

        public AudioSource Music;
        public AudioSource Voice;
        public AudioSource[] TaiyakiBoosts;
        public AudioSource Purr;

        public AudioClip[] CraftJobCompletion;
        public AudioClip PrestigeTransition;
        public AudioClip OfflineProgress;
        public AudioClip StartProgress;
        public AudioClip PauseProgress;
        public AudioClip[] ClickKitty;
        public AudioClip Talk;
        public AudioClip GachaPull;
        public AudioClip GachaReveal;
        public AudioClip GachaItem;
        public AudioClip Toast;
        public AudioClip UpgradeJob;

        private KittySound lastSound;

        /// <summary>
        /// Reads the three stored levels from Settings and applies each one to its group of
        /// sources.
        /// </summary>
        public void SetVolume()
        {
            SetSfxVolume(Settings.SfxVolume);
            SetMusicVolume(Settings.MusicVolume);
            SetVoiceVolume(Settings.VoicesVolume);
        }

        /// <summary>
        /// Effect volume also covers the TaiyakiBoosts sources and the Purr source, not just the
        /// pool.
        /// </summary>
        public void SetSfxVolume(float volume)
        {
            foreach (var source in Sources)
            {
                if (source != null)
                    source.volume = volume;
            }

            foreach (var source in TaiyakiBoosts)
            {
                if (source != null)
                    source.volume = volume;
            }
            Purr.volume = volume;
        }

        public void SetMusicVolume(float volume)
        {
            if (Music != null)
            {
                Music.volume = volume;
                try
                {
                    // Zero volume pauses the music instead of playing it silently, and any nonzero
                    // volume starts it again if it has stopped.
                    if (Music.volume == 0 && Music.isPlaying)
                    {
                        Music.Pause();
                    }
                    else if (Music.volume != 0 && !Music.isPlaying)
                    {
                        Music.Play();
                    }    
                }
                catch (Exception e)
                {
                }
                
            }
        }

        public void SetVoiceVolume(float volume)
        {
            if (Voice != null)
                Voice.volume = volume;
        }

        /// <summary>
        /// Linear scan that returns the first source not currently playing, or null when all of
        /// them are busy.
        /// </summary>
        private AudioSource FindAvailableSource()
        {
            for (int i = 0; i < Sources.Length; i++)
            {
                if (!Sources[i].isPlaying)
                {
                    return Sources[i];
                }
            }

            return null;
        }

        private bool focus = true;

        void OnApplicationFocus(bool focusStatus)
        {
            focus = focusStatus;
        }

        public void PlayOnce(AudioClip clip)
        {
            PlayOnce(clip, Settings.SfxVolume);
        }

        /// <summary>
        /// Skipped when voices are muted or no voice source is set. A different sound interrupts
        /// the current line, but the same sound is ignored until it finishes.
        /// </summary>
        public void PlayVoice(KittySound sound, AudioClip clip)
        {
            if (Settings.VoicesVolume == 0)
                return;
            
            if (Voice == null)
                return;
            
            if (Voice.isPlaying && lastSound == sound)
                return;

            // Recorded before playback so the next call can compare against it.
            lastSound = sound;
            try
            {
                Voice.Stop();
                Voice.clip = clip;
                Voice.Play();
                Voice.loop = false;
            }
            catch (Exception e)
            {
            }
        }
        
        /// <summary>
        /// Muting effects in Settings blocks this call even when a nonzero volume is passed in. The
        /// volume argument is written onto the chosen pooled source and stays there until something
        /// sets it again.
        /// </summary>
        public void PlayOnce(AudioClip clip, float volume)
        {
            if (Settings.SfxVolume == 0)
                return;
            
            var source = FindAvailableSource();

            if (source == null) return;

            try
            {
                // Stopping first clears anything left on the source before the new clip is
                // assigned.
                source.Stop();
                source.volume = volume;
                source.clip = clip;
                source.Play();
                source.loop = false;    
            }
            catch (Exception e)
            {
            }
        }

        public void PlayOnce(BuiltInSounds sound)
        {
            switch (sound)
            {
                case BuiltInSounds.CraftJobCompletion:
                    // Random.Range with int bounds excludes the upper bound, so any index from 0
                    // to Length - 1 can be chosen.
                    PlayOnce(CraftJobCompletion[Random.Range(0, CraftJobCompletion.Length)]);
                    break;
                case BuiltInSounds.PrestigeTransition:
                    PlayOnce(PrestigeTransition);
                    break;
                case BuiltInSounds.OfflineProgress:
                    PlayOnce(OfflineProgress);
                    break;
                case BuiltInSounds.StartProgress:
                    PlayOnce(StartProgress);
                    break;
                case BuiltInSounds.PauseProgress:
                    PlayOnce(PauseProgress);
                    break;
                case BuiltInSounds.ClickKitty:
                    PlayOnce(ClickKitty[Random.Range(0, ClickKitty.Length)]);
                    break;
                case BuiltInSounds.Talk:
                // Next has no clip of its own and plays the Talk clip.
                case BuiltInSounds.Next:
                    PlayOnce(Talk);
                    break;
                case BuiltInSounds.GachaPull:
                    PlayOnce(GachaPull);
                    break;
                case BuiltInSounds.GachaReveal:
                    PlayOnce(GachaReveal);
                    break;
                case BuiltInSounds.GachaItem:
                    PlayOnce(GachaItem);
                    break;
                case BuiltInSounds.Toast:
                    PlayOnce(Toast);
                    break;
                case BuiltInSounds.UpgradeJob:
                    PlayOnce(UpgradeJob);
                    break;
            }
        }
    }
}
