// Replacement for the members of SdlDotNet that this game calls, over Tao.Sdl: the window, surfaces
// decoded by SDL_image and fonts drawn by SDL_ttf.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using SdlDotNet.Graphics.Sprites;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
    public static class Video
    {
        public static Surface Screen { get; private set; }

        public static Surface SetVideoMode(int width, int height, bool resizable, bool openGL, bool fullScreen)
        {
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
            int flags = (resizable ? Sdl.SDL_RESIZABLE : 0) | (openGL ? Sdl.SDL_OPENGL : 0) | (fullScreen ? Sdl.SDL_FULLSCREEN : 0);
            IntPtr screen = Sdl.SDL_SetVideoMode(width, height, 32, flags);
            if (screen == IntPtr.Zero) throw new InvalidOperationException(Sdl.SDL_GetError());
            Screen = new Surface(screen);
            return Screen;
        }

        public static string WindowCaption
        {
            get
            {
                string title, icon;
                Sdl.SDL_WM_GetCaption(out title, out icon);
                return title;
            }
            set { Sdl.SDL_WM_SetCaption(value, value); }
        }
    }

    // Tao.Sdl's SDL_Surface has 32-bit offsets, so the fields are read here at their 64-bit
    // offsets. Surfaces made here are 32-bit RGB with no alpha channel, so per-surface alpha works.
    public class Surface
    {
        internal IntPtr Handle;
        private bool transparent;
        private Color transparentColor = Color.FromArgb(255, 0, 255);
        private bool alphaBlending;
        private byte alpha = 255;

        internal Surface(IntPtr handle)
        {
            Handle = handle;
        }

        public Surface(string file)
        {
            Surface image = new Surface(SdlImage.IMG_Load(file));
            if (image.Handle == IntPtr.Zero) throw new FileNotFoundException(Sdl.SDL_GetError(), file);
            Handle = Copy(image.Handle, new Rectangle(0, 0, image.Width, image.Height));
            image.Dispose();
        }

        internal static IntPtr Create(int width, int height)
        {
            return Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, 32, 0xFF0000, 0xFF00, 0xFF, 0);
        }

        internal static IntPtr Copy(IntPtr source, Rectangle part)
        {
            IntPtr copy = Create(part.Width, part.Height);
            Sdl.SDL_Rect from = Rect(part);
            Sdl.SDL_Rect to = Rect(new Rectangle(0, 0, part.Width, part.Height));
            Sdl.SDL_BlitSurface(source, ref from, copy, ref to);
            return copy;
        }

        private static Sdl.SDL_Rect Rect(Rectangle r)
        {
            return new Sdl.SDL_Rect((short)r.X, (short)r.Y, (short)r.Width, (short)r.Height);
        }

        public int Width { get { return Marshal.ReadInt32(Handle, 16); } }

        public int Height { get { return Marshal.ReadInt32(Handle, 20); } }

        private IntPtr Format { get { return Marshal.ReadIntPtr(Handle, 8); } }

        private int Map(Color c)
        {
            return Sdl.SDL_MapRGB(Format, c.R, c.G, c.B);
        }

        public Color GetPixel(Point point)
        {
            IntPtr pixels = Marshal.ReadIntPtr(Handle, 32);
            int pitch = (ushort)Marshal.ReadInt16(Handle, 24);
            byte r, g, b;
            Sdl.SDL_GetRGB(Marshal.ReadInt32(pixels, point.Y * pitch + point.X * 4), Format, out r, out g, out b);
            return Color.FromArgb(r, g, b);
        }

        public bool Transparent
        {
            get { return transparent; }
            set { transparent = value; Sdl.SDL_SetColorKey(Handle, value ? Sdl.SDL_SRCCOLORKEY : 0, Map(transparentColor)); }
        }

        public Color TransparentColor
        {
            get { return transparentColor; }
            set { transparentColor = value; Transparent = transparent; }
        }

        public bool AlphaBlending
        {
            get { return alphaBlending; }
            set { alphaBlending = value; Sdl.SDL_SetAlpha(Handle, value ? Sdl.SDL_SRCALPHA : 0, alpha); }
        }

        public byte Alpha
        {
            get { return alpha; }
            set { alpha = value; AlphaBlending = alphaBlending; }
        }

        public void Fill(Color color)
        {
            Sdl.SDL_Rect all = Rect(new Rectangle(0, 0, Width, Height));
            Sdl.SDL_FillRect(Handle, ref all, Map(color));
        }

        public void Blit(Surface source)
        {
            Blit(source, Point.Empty);
        }

        /// <summary>
        /// Returns nothing here, unlike SdlDotNet, whose Blit returns the rectangle drawn.
        /// </summary>
        internal void Blit(Surface source, Point at)
        {
            Sdl.SDL_Rect from = Rect(new Rectangle(0, 0, source.Width, source.Height));
            Sdl.SDL_Rect to = Rect(new Rectangle(at.X, at.Y, source.Width, source.Height));
            Sdl.SDL_BlitSurface(source.Handle, ref from, Handle, ref to);
        }

        public void Blit(Sprite sprite)
        {
            if (!sprite.Visible) return;
            Surface s = sprite.Surface;
            s.transparentColor = sprite.TransparentColor;
            s.Transparent = sprite.Transparent;
            s.alpha = sprite.Alpha;
            s.AlphaBlending = sprite.AlphaBlending;
            Blit(s, sprite.Position);
        }

        public void Blit(SpriteCollection sprites)
        {
            foreach (Sprite sprite in sprites)
                Blit(sprite);
        }

        // Shows the frame drawn on the screen surface.
        public void Update()
        {
            Sdl.SDL_Flip(Handle);
        }

        /// <summary>
        /// The class is not IDisposable here, unlike SdlDotNet's Surface, so a using statement
        /// cannot take it.
        /// </summary>
        public void Dispose()
        {
            Sdl.SDL_FreeSurface(Handle);
        }

        public Surface Convert(Surface toSurface)
        {
            return new Surface(Sdl.SDL_ConvertSurface(Handle, toSurface.Format, Sdl.SDL_SWSURFACE));
        }
    }

    public class SurfaceCollection : List<Surface>
    {
        // Cuts one row of a sheet into frames of the given size.
        public void Add(string file, Size frameSize, int row)
        {
            Surface sheet = new Surface(file);
            for (int x = 0; x + frameSize.Width <= sheet.Width; x += frameSize.Width)
                Add(new Surface(Surface.Copy(sheet.Handle, new Rectangle(new Point(x, row * frameSize.Height), frameSize))));
            sheet.Dispose();
        }
    }

    public class Font
    {
        internal IntPtr Handle;

        public Font(string file, int pointSize)
        {
            if (SdlTtf.TTF_WasInit() == 0) SdlTtf.TTF_Init();
            Handle = SdlTtf.TTF_OpenFont(file, pointSize);
            if (Handle == IntPtr.Zero) throw new FileNotFoundException(Sdl.SDL_GetError(), file);
        }
    }
}
