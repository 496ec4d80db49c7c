/*
 * Runs the game. It opens the window and mixer, loads every level, then drives a fixed-step loop
 * from SDL tick events. Each step updates and draws one of three modes, chosen by shared static
 * state. A CurrentLevelIndex of -1 is the intro screen, and EndGame switches to a timed credits
 * sequence. Otherwise the player and the levels next to the current one are updated, and the
 * current level is drawn. Player reads the spawn point and current level from these static fields
 * and calls ScreenFlash, while Ending switches the game into its closing sequence.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using SdlDotNet.Audio;

namespace OneOfAKind
{
    public class OneOfAKind
    {
        /// <summary>
        /// Length of one logic step in SDL ticks. For example, with an FPS of 60 it is about 16.67,
        /// so a 50-tick gap between events runs three updates and carries almost nothing over.
        /// </summary>
        private const double ticksPerFrame = 1000.0 / Constants.FPS;

        /// <summary>
        /// Loads levels in order, so a level's position in Levels equals the index passed to
        /// LoadLevel. The index is set to -1 so the game starts on the intro screen.
        /// </summary>
        private void GameInit()
        {
            for (int i = 0; i < Constants.Levels; i++)
                Levels.Add(Level.LoadLevel(i));

            CurrentLevelIndex = -1;

            Player = new Player(Constants.PlayerStartCoords);
        }

        public static void Main()
        {
            OneOfAKind game = new OneOfAKind();
            // GameInit must run before Run, because the input and tick handlers index Levels and
            // use Player.
            game.GameInit();

            game.Run();
        }

        public OneOfAKind()
        {
            // The window must exist before Run loads its overlay surfaces.
            Video.SetVideoMode(Constants.WindowWidth, Constants.WindowHeight, false, false, false);
            Video.WindowCaption = "One Of A Kind v1.01 by BeldeVex(JALVIFEN)";

            // Opens the mixer at 44100 Hz, 16-bit signed stereo, with a 4096-sample buffer and 32
            // channels. The sound calls in these files check FindAvailableChannel first, so a
            // sound is skipped when every channel is busy.
            Mixer.Open(44100, AudioFormat.Format16BitSigned, SoundChannel.Stereo, 4096);
            Mixer.ChannelsAllocated = 32;
        }

        public static bool EndGame = false;
        /// <summary>
        /// Counts update steps since Ending was called and schedules every event of the credits
        /// sequence.
        /// </summary>
        public static int EndingTimer = 0;

        public static List<Level> Levels = new List<Level>();
        public static int CurrentLevelIndex;

        /// <summary>
        /// Where the player returns on respawn. It is reset each time the player crosses into
        /// another level, so it marks where that level was entered.
        /// </summary>
        public static float LevelSpawnPointX = Constants.PlayerStartCoords.X;
        public static float LevelSpawnPointY = Constants.PlayerStartCoords.Y;

        public static Player Player;
        public static Message IntroMessage;

        /// <summary>
        /// Throws while the index is -1, so the handlers here test for the intro screen before
        /// calling it.
        /// </summary>
        public static Level CurrentLevel()
        {
            return Levels[CurrentLevelIndex];
        }

        /// <summary>
        /// Time from tick events not yet turned into update steps. It is carried between Tick calls
        /// so steps keep a fixed rate whatever the event rate.
        /// </summary>
        private double accumulator = 0;

        private static SdlDotNet.Graphics.Font endFont = new SdlDotNet.Graphics.Font("fnt/font.ttf", 20);
        private static Music music = new Music("mus/oneofakind.ogg");
        private static Music endMusic = new Music("mus/ending.ogg");
        private static Surface flashSurface;
        private static Surface aquaFlashSurface;
        private static Surface fadeSurface;
        /// <summary>
        /// Durations in update steps. The flash and fade timers count down from these once per
        /// Update.
        /// </summary>
        private const int screenFlashDuration = 15;
        private const int screenFadeDuration = 60;
        private static int screenFlashTimer = 0;
        private static int screenFadeTimer = 0;
        private static bool regularEnd;
        private static List<Message> EndMessages = new List<Message>();

        public void Run()
        {
            flashSurface = new Surface("img/flash.png");
            flashSurface.AlphaBlending = true;
            aquaFlashSurface = new Surface("img/aquaflash.png");
            aquaFlashSurface.AlphaBlending = true;
            fadeSurface = new Surface("img/fade.png");
            fadeSurface.AlphaBlending = true;

            IntroMessage = new Message("I am not very special.", Level.textFont, Color.White, new Point(240,230), 0, 400, -1);
            IntroMessage.Alpha = 255;

            music.Play(true);

            Events.Quit += new EventHandler<QuitEventArgs>(Quit);
            // The target is set high so ticks arrive often; the accumulator in Tick, not the event
            // rate, paces the updates.
            Events.TargetFps = 6000;
            Events.Tick += new EventHandler<TickEventArgs>(Tick);
            Events.KeyboardDown += new EventHandler<KeyboardEventArgs>(KeyboardDown);
            Events.MouseButtonDown += new EventHandler<MouseButtonEventArgs>(MouseDown);

            // Blocks here until QuitApplication is called.
            Events.Run();
        }

        private void MouseDown(object sender, MouseButtonEventArgs eventArgs)
        {
            // A click on the intro screen starts level 0 and begins the fade-in. Clicks are
            // otherwise ignored.
            if (CurrentLevelIndex == -1)
            {
                CurrentLevelIndex = 0;
                screenFadeTimer = screenFadeDuration;

                return;
            }
        }

        private void Quit(object sender, QuitEventArgs e)
        {
            Events.QuitApplication();
        }

        private void KeyboardDown(object sender, KeyboardEventArgs eventArgs)
        {
            // The first key on the intro screen only starts the game, and keys are ignored during
            // the ending. Otherwise the key goes to the player and then to each Reflection sprite
            // in the current level.
            if (CurrentLevelIndex == -1)
            {
                CurrentLevelIndex = 0;
                screenFadeTimer = screenFadeDuration;

                return;
            }

            if (EndGame) return;

            Player.Update(eventArgs);
            for (int i = 0; i < CurrentLevel().Sprites.Count; i++)
            {
                Sprite s = CurrentLevel().Sprites[i];
                if (s is Reflection)
                    s.Update(eventArgs);
            }
        }

        private void Tick(object sender, TickEventArgs eventArgs)
        {
            accumulator += eventArgs.TicksElapsed;

            // When less than one step has built up, nothing is updated or redrawn.
            if (accumulator < ticksPerFrame) return;

            // Runs as many fixed steps as the built-up time covers, then draws once. A slow frame
            // thus catches up on logic without drawing the frames in between.
            while (accumulator >= ticksPerFrame)
            {
                Update(eventArgs);
                accumulator -= ticksPerFrame;
            }

            Draw(Video.Screen);
            Video.Screen.Update();
        }

        private void Update(TickEventArgs eventArgs)
        {
            if (CurrentLevelIndex == -1)
            {
                IntroMessage.Update(eventArgs);

                return;
            }

            if (EndGame)
            {
                // Credits run on fixed step counts. Each message appears at one count and fades
                // out 200 steps later, the last one 400 steps later. EndMessages indices 0 to 4
                // follow the order the messages are added.
                EndingTimer++;

                if (EndingTimer == 420)
                    endMusic.Play();

                if (EndingTimer == 420)
                {
                    Message title = new Message("One of a Kind", endFont, Color.White, new Point(250, 220), -10, 300, CurrentLevelIndex);
                    EndMessages.Add(title);
                }
                if (EndingTimer == 620)
                {
                    EndMessages[0].FadeOut();
                }
                if (EndingTimer == 720)
                {
                    Message programmed = new Message("Programmed by BeldeVex(JALVIFEN)", endFont, Color.White, new Point(250, 220), -10, 300, CurrentLevelIndex);
                    EndMessages.Add(programmed);
                }
                if (EndingTimer == 920)
                {
                    EndMessages[1].FadeOut();
                }
                if (EndingTimer == 1020)
                {
                    Message composed = new Message("Music by BeldeVex(JALVIFEN)", endFont, Color.White, new Point(210, 220), -10, 300, CurrentLevelIndex);
                    EndMessages.Add(composed);
                }
                if (EndingTimer == 1220)
                {
                    EndMessages[2].FadeOut();
                }
                if (EndingTimer == 1320)
                {
                    Message art = new Message("Art by BeldeVex(JALVIFEN)", endFont, Color.White, new Point(215, 220), -10, 300, CurrentLevelIndex);
                    EndMessages.Add(art);
                }
                if (EndingTimer == 1520)
                {
                    EndMessages[3].FadeOut();
                }
                if (EndingTimer == 1620)
                {
                    Message ld = new Message("Developed in 48 hours for Ludum Dare 22", endFont, Color.White, new Point(220, 220), -10, 230, CurrentLevelIndex);
                    EndMessages.Add(ld);
                }
                if (EndingTimer == 2020)
                {
                    EndMessages[4].FadeOut();
                }
                foreach (Message m in EndMessages)
                {
                    m.Update(eventArgs);
                }
                if (EndingTimer == 2120)
                {
                    // Fades the music out over 6000 ms; the application quits 500 steps later.
                    MusicPlayer.Fadeout(6000);
                }
                if (EndingTimer == 2620)
                    Events.QuitApplication();
                return;
            }

            Player.Update(eventArgs);
            // Also updates the levels before and after the current one, skipping indices outside
            // Levels, so neighbouring levels keep running while only the current one is drawn.
            for (int i = CurrentLevelIndex-1; i <= CurrentLevelIndex+1; i++)
            {
                if (i >= 0 && i < Levels.Count)
                {
                    Levels[i].Update(eventArgs);
                }
            }

            // handle level switching
            if (Player.Center.X > Constants.PlayfieldWidth)
            {
                // Entering the last level fades the music out, unless a fade is already running.
                CurrentLevelIndex++;

                if (CurrentLevelIndex == Levels.Count-1 && !MusicPlayer.IsFading)
                {
                    MusicPlayer.Fadeout(1000);
                }

                // Moves the player to the left side of the new level, one pixel further in, and
                // makes that the new spawn point. For example, with a width of 640, a realX of 636
                // becomes -3.
                Player.realX -= Constants.PlayfieldWidth;
                Player.realX += 1;
                Player.X = (int)Player.realX;
                LevelSpawnPointX = Player.realX;
                LevelSpawnPointY = Player.realY;
            }
            // Mirror of the right-edge case. Together with the clamping loops below, leaving the
            // first level to the left or the last one to the right still moves the player, but
            // keeps the index within Levels.
            if (Player.Center.X < 0)
            {
                CurrentLevelIndex--;

                Player.realX += Constants.PlayfieldWidth;
                Player.realX -= 1;
                Player.X = (int)Player.realX;
                LevelSpawnPointX = Player.realX;
                LevelSpawnPointY = Player.realY;
            }

            while (CurrentLevelIndex < 0) CurrentLevelIndex++;
            while (CurrentLevelIndex >= Levels.Count) CurrentLevelIndex--;

            // Both timers stop at zero, which Draw treats as no overlay.
            if (screenFlashTimer > 0) screenFlashTimer--;
            if (screenFadeTimer > 0) screenFadeTimer--;
        }

        /// <summary>
        /// Restarts the flash at full strength; it fades over the next 15 steps.
        /// </summary>
        public static void ScreenFlash()
        {
            screenFlashTimer = screenFlashDuration;
        }

        private void Draw(Surface destination)
        {
            if (CurrentLevelIndex == -1)
            {
                destination.Fill(Color.Black);
                destination.Blit(IntroMessage);

                return;
            }

            if (EndGame)
            {
                destination.Fill(Color.Black);
                // For the first 120 steps of the ending the screen is solid white, or cyan when
                // the ending is not regular. From 120 to 360 the fade overlay goes from
                // transparent to opaque, reaching alpha 127 at step 240. After that only black
                // remains behind the credits.
                if (EndingTimer < 120)
                {
                    if (regularEnd)
                        destination.Fill(Color.White);
                    else
                        destination.Fill(Color.FromArgb(0, 255, 255));
                }
                else if (EndingTimer < 360)
                {
                    if (regularEnd)
                        destination.Fill(Color.White);
                    else
                        destination.Fill(Color.FromArgb(0, 255, 255));
                    fadeSurface.Alpha = (byte)(255 * ((EndingTimer - 120) / 240.0));
                    destination.Blit(fadeSurface);
                }

                foreach (Message m in EndMessages)
                    destination.Blit(m);
                return;
            }

            // Draw order sets layering: backdrop, level sprites, the player, then the flash and
            // fade overlays on top.
            destination.Blit(CurrentLevel().Backdrop);
            CurrentLevel().Draw(destination);
            destination.Blit(Player);

            if (screenFlashTimer > 0)
            {
                if (EndGame && !regularEnd)
                {
                    aquaFlashSurface.Alpha = (byte)(192 * screenFlashTimer / (float)screenFlashDuration);
                    destination.Blit(aquaFlashSurface);
                }
                else
                {
                    // Alpha shrinks linearly with the timer: 192 with 15 steps left, 64 with 5.
                    flashSurface.Alpha = (byte)(192 * screenFlashTimer / (float)screenFlashDuration);
                    destination.Blit(flashSurface);
                }
            }
            if (screenFadeTimer > 0)
            {
                // Fade-in after the intro: alpha is 255 when the timer is full and about 127
                // halfway through.
                fadeSurface.Alpha = (byte)(255 * screenFadeTimer / (float)screenFadeDuration);
                destination.Blit(fadeSurface);
            }
        }

        /// <summary>
        /// Switches every mode check over to the ending. The flash sound plays only if the mixer
        /// has a free channel.
        /// </summary>
        public static void Ending(bool regular)
        {
            regularEnd = regular;
            EndGame = true;
            if (Mixer.FindAvailableChannel() > -1)
            {
                AloneCloud.flashSound.Volume = 64;
                AloneCloud.flashSound.Play();
            }
        }
    }
}
