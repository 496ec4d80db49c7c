// Replacement for the members of SdlDotNet that this game calls, over Tao.Sdl: SDL_mixer.
using System;
using System.IO;
using Tao.Sdl;

namespace SdlDotNet.Audio
{
    public enum AudioFormat : short
    {
        Format16BitSigned = unchecked((short)0x8010)
    }

    public enum SoundChannel
    {
        Stereo = 2
    }

    public static class Mixer
    {
        public static void Open(int frequency, AudioFormat format, SoundChannel channels, int chunkSize)
        {
            if (SdlMixer.Mix_OpenAudio(frequency, (short)format, (int)channels, chunkSize) != 0)
                throw new InvalidOperationException(Sdl.SDL_GetError());
        }

        public static int ChannelsAllocated
        {
            get { return SdlMixer.Mix_AllocateChannels(-1); }
            set { SdlMixer.Mix_AllocateChannels(value); }
        }

        // -1 when every channel is busy.
        public static int FindAvailableChannel()
        {
            return SdlMixer.Mix_GroupAvailable(-1);
        }
    }

    public class Sound
    {
        private IntPtr chunk;

        public Sound(string file)
        {
            chunk = SdlMixer.Mix_LoadWAV(file);
            if (chunk == IntPtr.Zero) throw new FileNotFoundException(Sdl.SDL_GetError(), file);
        }

        public int Volume
        {
            get { return SdlMixer.Mix_VolumeChunk(chunk, -1); }
            set { SdlMixer.Mix_VolumeChunk(chunk, value); }
        }

        public void Play()
        {
            // Returns nothing here, unlike SdlDotNet, whose Sound.Play returns the Channel it
            // plays on.
            SdlMixer.Mix_PlayChannel(-1, chunk, 0);
        }
    }

    public class Music
    {
        private IntPtr music;

        public Music(string file)
        {
            music = SdlMixer.Mix_LoadMUS(file);
            if (music == IntPtr.Zero) throw new FileNotFoundException(Sdl.SDL_GetError(), file);
        }

        public void Play(bool loop)
        {
            SdlMixer.Mix_PlayMusic(music, loop ? -1 : 1);
        }

        public void Play()
        {
            Play(false);
        }
    }

    public static class MusicPlayer
    {
        public static void Fadeout(int milliseconds)
        {
            SdlMixer.Mix_FadeOutMusic(milliseconds);
        }

        public static bool IsFading
        {
            get { return SdlMixer.Mix_FadingMusic() != SdlMixer.MIX_NO_FADING; }
        }
    }
}
