// Replacement for the members of SdlDotNet that this game calls, over Tao.Sdl: keys and mouse buttons.
using System;
using Tao.Sdl;

namespace SdlDotNet.Input
{
    // The values are SDL 1.2's key symbols.
    public enum Key
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        R = 114,
        UpArrow = 273,
        RightArrow = 275,
        LeftArrow = 276
    }

    public class KeyboardEventArgs : EventArgs
    {
        public KeyboardEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public class MouseButtonEventArgs : EventArgs
    {
    }

    public static class Keyboard
    {
        public static bool IsKeyPressed(Key key)
        {
            int count;
            return Sdl.SDL_GetKeyState(out count)[(int)key] != 0;
        }
    }
}
