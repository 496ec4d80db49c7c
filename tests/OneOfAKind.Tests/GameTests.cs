/*
 * Drives the game end to end through SDL with dummy video and audio drivers. The static
 * constructor runs Main once for about 200 ms of ticks and records whether music played and the
 * title was drawn; each test then rewrites the game's public static state (level, spawn point,
 * player) before acting. Input arrives two ways: events pushed into SDL's queue and consumed by a
 * run of the game's event loop, and held keys written straight into SDL's key-state array, which
 * Keyboard.IsKeyPressed reads. Step advances the player and the level by fixed ticks without the
 * loop, while Run lets the real loop tick until a condition holds or time runs out. All tests
 * share this state, so parallel running is turned off.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Tao.Sdl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OneOfAKind
{
	// The game is started once through Main, headless; each test then sets the screen it needs
	// through the game's public static state and drives it by SDL events or the sprites' updates.
	public class GameTests
	{
		/// <summary>
		/// Gives the raw address of SDL's key-state array, so Hold can write into the same memory
		/// that Keyboard.IsKeyPressed reads.
		/// </summary>
		[DllImport("libSDL-1.2.so.0")]
		private static extern IntPtr SDL_GetKeyState(IntPtr numkeys);

		/// <summary>
		/// One shared 17 ms tick, about one frame at the stub loop's 60 fps target (1000 / 60 ≈
		/// 16.7), used by Step for every update.
		/// </summary>
		private static readonly TickEventArgs tick = new TickEventArgs(17);
		private static bool musicAtStart;
		private static bool titleOnBlack;

		static GameTests()
		{
			// The dummy drivers let SDL open a window and audio without a display or sound device.
			Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "dummy");
			Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
			// Relative asset paths, such as the music file loaded in the screen test, resolve
			// against the build output.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Start();
		}

		// Apart from the static constructor, so that the game's static fields load from the
		// directory set there.
		private static void Start()
		{
			int ms = 0;
			// Stops the loop once real ticks add up to more than 200 ms, so Main returns; at about
			// 17 ms a tick, that is around the twelfth frame.
			EventHandler<TickEventArgs> stop = (s, e) => { if ((ms += e.TicksElapsed) > 200) Events.QuitApplication(); };
			Events.Tick += stop;
			OneOfAKind.Main();
			// ms keeps its total, so if this handler stayed attached it would quit every later
			// loop on its first tick.
			Events.Tick -= stop;
			// Recorded here, before any test starts or fades music itself.
			musicAtStart = SdlMixer.Mix_PlayingMusic() == 1;
			// True when some pixel in the band where the title is drawn is white and the top-left
			// corner is black.
			titleOnBlack = Lit(new Rectangle(240, 230, 200, 15), Color.White) && Video.Screen.GetPixel(new Point(5, 5)).ToArgb() == Color.Black.ToArgb();
		}

		/// <summary>
		/// Returns true on the first pixel whose colour matches exactly; an empty rectangle gives
		/// false.
		/// </summary>
		private static bool Lit(Rectangle area, Color color)
		{
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (Video.Screen.GetPixel(new Point(x, y)).ToArgb() == color.ToArgb()) return true;
			return false;
		}

		/// <summary>
		/// Loads the level afresh so pieces, clouds and messages changed by earlier tests start
		/// over, clears the ending, makes (x, y) the respawn point, releases all keys and places a
		/// new Player there.
		/// </summary>
		private static Player Enter(int level, int x, int y)
		{
			OneOfAKind.Levels[level] = Level.LoadLevel(level);
			OneOfAKind.CurrentLevelIndex = level;
			OneOfAKind.EndGame = false;
			OneOfAKind.EndingTimer = 0;
			OneOfAKind.LevelSpawnPointX = x;
			OneOfAKind.LevelSpawnPointY = y;
			Hold();
			return OneOfAKind.Player = new Player(new Point(x, y));
		}

		/// <summary>
		/// Each call replaces the whole held set: listed keys get 1 and every other Key value gets
		/// 0, so Hold() releases everything.
		/// </summary>
		private static void Hold(params Key[] keys)
		{
			IntPtr state = SDL_GetKeyState(IntPtr.Zero);
			foreach (Key key in Enum.GetValues(typeof(Key)))
				Marshal.WriteByte(state, (int)key, (byte)(keys.Contains(key) ? 1 : 0));
		}

		/// <summary>
		/// Moves the game in whole steps that do not depend on real time: each step updates the
		/// player, then the current level.
		/// </summary>
		private static void Step(int steps)
		{
			for (int i = 0; i < steps; i++)
			{
				OneOfAKind.Player.Update(tick);
				OneOfAKind.CurrentLevel().Update(tick);
			}
		}

		/// <summary>
		/// Fills in the event's type, its key part's type and the key symbol, which are what the
		/// stub loop reads; for events other than key presses the key stays 0.
		/// </summary>
		private static void Push(int type, Key key = 0)
		{
			Sdl.SDL_Event e = new Sdl.SDL_Event();
			e.type = (byte)type;
			e.key.type = (byte)type;
			e.key.keysym.sym = (int)key;
			Sdl.SDL_PushEvent(out e);
		}

		// Runs the game's event loop until done holds; false when it had to be stopped after ms.
		private static bool Run(Func<bool> done, int ms = 3000)
		{
			// elapsed adds up the loop's real ticks; past ms, late is set and the loop is quit
			// even though done is still false.
			int elapsed = 0;
			bool late = false;
			EventHandler<TickEventArgs> check = (s, e) =>
			{
				late = (elapsed += e.TicksElapsed) > ms;
				if (late || done()) Events.QuitApplication();
			};
			Events.Tick += check;
			Events.Run();
			Events.Tick -= check;
			return !late;
		}

		// A key press as the window delivers it, followed by closing the window.
		private static void Press(Key key)
		{
			Push(Sdl.SDL_KEYDOWN, key);
			Push(Sdl.SDL_QUIT);
			// Run must return true: the loop has to end through the pushed quit, not by the 3000
			// ms timeout.
			Assert.True(Run(() => false));
		}

		/// <summary>
		/// Sorted top to bottom by Y, so index 0 is the highest piece of that colour and [2] is the
		/// lowest of three.
		/// </summary>
		private static ColorWall[] Pieces(string key)
		{
			return OneOfAKind.CurrentLevel().Sprites.OfType<ColorWall>().Where(w => w.DisappearKey() == key).OrderBy(w => w.Y).ToArray();
		}

		private static int Clouds()
		{
			return OneOfAKind.CurrentLevel().Sprites.OfType<AloneCloud>().Count();
		}

		[Fact]
		public void Start_OpensTheTitleWindowWithMusic()
		{
			// These checks use values recorded at startup, because later tests change the screen
			// and the music.
			Assert.Equal(new Size(640, 480), new Size(Video.Screen.Width, Video.Screen.Height));
			Assert.Equal("One Of A Kind v1.01 by BeldeVex(JALVIFEN)", Video.WindowCaption);
			Assert.True(titleOnBlack);
			Assert.True(musicAtStart);
		}

		[Fact]
		public void Title_KeyOrMouseButtonStartsScreenOneFadingIn()
		{
			Enter(0, 160, 340);
			// Index -1 puts the game back on the title while screen one is already loaded.
			OneOfAKind.CurrentLevelIndex = -1;
			Press(Key.R);
			Assert.Equal(0, OneOfAKind.CurrentLevelIndex);
			Run(() => false, 50);
			// Green is still below 50 after 50 ms and reaches 100 after 1300 ms more, so screen
			// one fades in rather than appearing at once.
			Assert.True(Video.Screen.GetPixel(new Point(300, 400)).G < 50);
			Run(() => false, 1300);
			Assert.Equal(100, Video.Screen.GetPixel(new Point(300, 400)).G);

			OneOfAKind.CurrentLevelIndex = -1;
			Push(Sdl.SDL_MOUSEBUTTONDOWN);
			Push(Sdl.SDL_QUIT);
			Run(() => false);
			Assert.Equal(0, OneOfAKind.CurrentLevelIndex);
		}

		[Fact]
		public void Walk_ArrowsMoveTwoPixelsAStepAndBothStandStill()
		{
			Player player = Enter(0, 160, 340);
			Hold(Key.RightArrow);
			Step(10);
			// Ten steps right from 160 reach 180, so the figure moves 2 pixels a step; both arrows
			// held together leave it where it is.
			Assert.Equal(180, player.X);
			Hold(Key.LeftArrow);
			Step(5);
			Assert.Equal(170, player.X);
			Hold(Key.LeftArrow, Key.RightArrow);
			Step(5);
			Assert.Equal(170, player.X);
		}

		[Fact]
		public void Walk_TilesAndShownPiecesStopFlushButHiddenPiecesLetThrough()
		{
			Player player = Enter(0, 100, 340);
			Hold(Key.LeftArrow);
			Step(100);
			// 100 steps left from 100 could reach -100, but the figure stops at 20.
			Assert.Equal(20, player.X);

			player = Enter(4, 200, 340);
			Hold(Key.RightArrow);
			Step(40);
			// From 200, forty steps could reach 280, but the figure stops at 238; once the lowest
			// cyan piece is hidden, ten more steps take it to 258.
			Assert.Equal(238, player.X);
			Pieces("cyan_wall")[2].SetVisible(false);
			Step(10);
			Assert.Equal(258, player.X);
		}

		[Fact]
		public void Jump_RisesAboutFortyFivePixelsAndLands()
		{
			Player player = Enter(0, 160, 340);
			Press(Key.UpArrow);
			Step(21);
			// A rise of 40 to 45 pixels from 340 after 21 steps; 30 steps later the figure is back
			// on the floor at 340.
			Assert.InRange(player.Y, 295, 300);
			Step(30);
			Assert.Equal(340, player.Y);
		}

		[Fact]
		public void Jump_NotInTheAirAndACeilingStopsTheRise()
		{
			Player player = Enter(0, 160, 340);
			Press(Key.UpArrow);
			Step(10);
			// The second press comes in mid-air, so after 10 + 11 steps the height matches that of
			// a single jump.
			Press(Key.UpArrow);
			Step(11);
			Assert.InRange(player.Y, 295, 300);

			player = Enter(12, 404, 340);
			Pieces("blue_block")[1].SetVisible(false);
			Press(Key.UpArrow);
			// With the lower blue piece hidden, the figure is still at 340 ten steps after
			// jumping.
			Step(10);
			Assert.Equal(340, player.Y);
		}

		[Fact]
		public void Cloud_ShowsTheTouchedPieceHidesTheRestOfItsColourAndFades()
		{
			// 238 is where the figure stops against the cyan pieces in the walking test.
			Enter(4, 238, 340);
			Press(Key.Space);
			Assert.Equal(1, Clouds());
			Step(1);
			Assert.Equal(new[] { false, false, true }, Pieces("cyan_wall").Select(w => w.IsVisible()));
			Assert.All(Pieces("cyan_block"), w => Assert.True(w.IsVisible()));
			// The cloud is still there after 59 steps and is gone on the 60th, which is about one
			// second at 17 ms a step.
			Step(58);
			Assert.Equal(1, Clouds());
			Step(1);
			Assert.Equal(0, Clouds());
		}

		[Fact]
		public void Cloud_NoSwapWhenThePieceToShowOverlapsTheFigure()
		{
			// Here the hidden lowest piece would overlap the figure if shown, so the swap is
			// skipped and the visibility set just before stays unchanged.
			Enter(4, 250, 340);
			Pieces("cyan_wall")[2].SetVisible(false);
			Press(Key.Space);
			Step(1);
			Assert.Equal(new[] { true, true, false }, Pieces("cyan_wall").Select(w => w.IsVisible()));
		}

		[Fact]
		public void Respawn_ResetsFigureCloudsPiecesAndReflection()
		{
			Player player = Enter(12, 60, 340);
			Hold(Key.RightArrow);
			Step(60);
			Reflection reflection = OneOfAKind.CurrentLevel().Sprites.OfType<Reflection>().Single();
			// Sixty steps right have moved the reflection away from its start at x = 100.
			Assert.NotEqual(100, reflection.X);
			Press(Key.Space);
			Step(1);
			Press(Key.Escape);
			Assert.Equal(new Point(60, 340), player.Position);
			Assert.Equal(0, Clouds());
			Assert.All(OneOfAKind.CurrentLevel().Sprites.OfType<ColorWall>(), w => Assert.True(w.IsVisible()));
			Step(10);
			Assert.Equal(new Point(100, 100), reflection.Position);
		}

		[Fact]
		public void Screens_EdgesChangeScreenSetRespawnAndTheLastFadesTheMusic()
		{
			Player player = Enter(0, 630, 340);
			Hold(Key.RightArrow);
			Assert.True(Run(() => OneOfAKind.CurrentLevelIndex == 1));
			// Crossing the right edge makes the new spawn point sit just inside the left edge of
			// screen one.
			Assert.InRange(OneOfAKind.LevelSpawnPointX, -6, 0);
			Hold(Key.LeftArrow);
			Assert.True(Run(() => OneOfAKind.CurrentLevelIndex == 0));
			Assert.InRange(player.X, 620, 640);

			Enter(15, 630, 340);
			// Music is started here because earlier tests may have faded or replaced it.
			SdlMixer.Mix_PlayMusic(SdlMixer.Mix_LoadMUS("mus/oneofakind.ogg"), -1);
			Hold(Key.RightArrow);
			Assert.True(Run(() => OneOfAKind.CurrentLevelIndex == 16));
			Assert.Equal(SdlMixer.MIX_FADING_OUT, SdlMixer.Mix_FadingMusic());
		}

		[Fact]
		public void Messages_FadeInOncePassedOnTheirOwnScreen()
		{
			Enter(0, 20, 340);
			Message[] messages = OneOfAKind.CurrentLevel().Sprites.OfType<Message>().ToArray();
			Hold(Key.RightArrow);
			// Twenty steps right from 20 bring the figure to 60; screen one is updated twice with
			// its figure elsewhere, and its message stays at alpha 0.
			Step(20);
			OneOfAKind.Levels[1].Update(tick);
			OneOfAKind.Levels[1].Update(tick);
			Assert.Equal(0, OneOfAKind.Levels[1].Sprites.OfType<Message>().First().Alpha);
			Assert.True(messages[0].Alpha > 0);
			Assert.Equal(0, messages[1].Alpha);
		}

		[Fact]
		public void Reflection_WakesBeneathThenWalksJumpsAndSwapsWithItsCloud()
		{
			Enter(13, 200, 340);
			Reflection reflection = OneOfAKind.CurrentLevel().Sprites.OfType<Reflection>().Single();
			Press(Key.Space);
			Assert.Equal(1, Clouds());
			Hold(Key.RightArrow);
			Step(10);
			// Ten steps right bring the reflection to 240, and ten more take it further.
			Assert.Equal(240, reflection.X);
			Step(10);
			Assert.True(reflection.X > 240);
			Hold();
			Press(Key.UpArrow);
			Step(10);
			Assert.True(reflection.Y < 90);

			Enter(12, 60, 340);
			Hold(Key.RightArrow);
			Step(60);
			Press(Key.Space);
			Step(1);
			// On screen 12 the swap with the reflection's cloud leaves the upper blue piece shown
			// and the lower one hidden.
			Assert.Equal(new[] { true, false }, Pieces("blue_block").Select(w => w.IsVisible()));
		}

		[Fact]
		public void Endings_CloudsInTheLastScreenStartWhiteOrAquaEndingThenCreditsAndClose()
		{
			Enter(16, 380, 340);
			Press(Key.Space);
			Step(1);
			Assert.True(OneOfAKind.EndGame);
			// Once the timer passes 1, the corner pixel shows the ending's background: white here,
			// aqua when starting from x = 420.
			Run(() => OneOfAKind.EndingTimer > 1);
			Assert.Equal(Color.White.ToArgb(), Video.Screen.GetPixel(new Point(5, 5)).ToArgb());
			int clouds = Clouds();
			// During the ending a press of Space adds no cloud.
			Press(Key.Space);
			Assert.Equal(clouds, Clouds());
			// Skipping the timer ahead checks the credits: music plays and white text is lit
			// between 520 and the forced stop.
			OneOfAKind.EndingTimer = 419;
			Assert.True(Run(() => OneOfAKind.EndingTimer > 520));
			Assert.Equal(1, SdlMixer.Mix_PlayingMusic());
			Assert.True(Lit(new Rectangle(250, 220, 150, 20), Color.White));
			OneOfAKind.EndingTimer = 2619;
			// From 2619 the loop must end on its own within 3000 ms, since done never holds.
			Assert.True(Run(() => false));

			Enter(16, 420, 340);
			Press(Key.Space);
			Step(1);
			Run(() => OneOfAKind.EndingTimer > 1);
			Assert.Equal(Color.Aqua.ToArgb(), Video.Screen.GetPixel(new Point(5, 5)).ToArgb());
		}

		[Fact]
		public void Endings_NotOutsideTheLastScreen()
		{
			Enter(15, 220, 100);
			Press(Key.Space);
			Step(1);
			// The same action on screen 15 leaves EndGame false.
			Assert.False(OneOfAKind.EndGame);
		}

		[Fact]
		public void Quit_ClosingTheWindowEndsTheLoop()
		{
			Push(Sdl.SDL_QUIT);
			// A quit event alone ends the loop well before the timeout.
			Assert.True(Run(() => false));
		}
	}
}
