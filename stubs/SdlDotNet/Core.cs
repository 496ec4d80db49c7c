// Replacement for the members of SdlDotNet that this game calls, over Tao.Sdl: the event loop.
using System;
using SdlDotNet.Input;
using Tao.Sdl;

namespace SdlDotNet.Core
{
    public class TickEventArgs : EventArgs
    {
        public TickEventArgs(int ticksElapsed)
        {
            TicksElapsed = ticksElapsed;
        }

        public int TicksElapsed { get; private set; }
    }

    public class QuitEventArgs : EventArgs
    {
    }

    public static class Events
    {
        private static bool quit;

        public static event EventHandler<TickEventArgs> Tick;
        public static event EventHandler<KeyboardEventArgs> KeyboardDown;
        public static event EventHandler<MouseButtonEventArgs> MouseButtonDown;
        public static event EventHandler<QuitEventArgs> Quit;

        public static int TargetFps { get; set; } = 60;

        public static void Run()
        {
            quit = false;
            int last = Sdl.SDL_GetTicks();
            while (!quit)
            {
                Sdl.SDL_Event e;
                while (!quit && Sdl.SDL_PollEvent(out e) != 0)
                {
                    if (e.type == Sdl.SDL_KEYDOWN)
                        KeyboardDown?.Invoke(null, new KeyboardEventArgs((Key)e.key.keysym.sym));
                    else if (e.type == Sdl.SDL_MOUSEBUTTONDOWN)
                        MouseButtonDown?.Invoke(null, new MouseButtonEventArgs());
                    else if (e.type == Sdl.SDL_QUIT)
                        Quit?.Invoke(null, new QuitEventArgs());
                }
                if (quit) return;

                int now = Sdl.SDL_GetTicks();
                Tick?.Invoke(null, new TickEventArgs(now - last));
                last = now;

                int wait = 1000 / TargetFps - (Sdl.SDL_GetTicks() - now);
                if (wait > 0) Sdl.SDL_Delay(wait);
            }
        }

        public static void QuitApplication()
        {
            quit = true;
        }
    }
}
