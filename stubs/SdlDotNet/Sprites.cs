// Replacement for the members of SdlDotNet that this game calls, over Tao.Sdl: sprites.
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Input;
using Tao.Sdl;

namespace SdlDotNet.Graphics.Sprites
{
    public class Sprite
    {
        public Sprite()
        {
        }

        public Sprite(string file)
        {
            Surface = new Surface(file);
        }

        public virtual Surface Surface { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Visible { get; set; } = true;
        // Applied to the surface when the sprite is drawn.
        public bool Transparent { get; set; }
        public Color TransparentColor { get; set; } = Color.FromArgb(255, 0, 255);
        public bool AlphaBlending { get; set; }
        public byte Alpha { get; set; } = 255;

        public Point Position
        {
            get { return new Point(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        public Rectangle Rectangle
        {
            get { return new Rectangle(X, Y, Surface.Width, Surface.Height); }
        }

        public Point Center
        {
            get { return new Point(X + Surface.Width / 2, Y + Surface.Height / 2); }
        }

        public bool IntersectsWith(Sprite sprite)
        {
            return Rectangle.IntersectsWith(sprite.Rectangle);
        }

        public virtual void Update(TickEventArgs args)
        {
        }

        public virtual void Update(KeyboardEventArgs args)
        {
        }
    }

    public class SpriteCollection : List<Sprite>
    {
    }

    public class AnimationCollection : List<Surface>
    {
        public void Add(SurfaceCollection surfaces)
        {
            AddRange(surfaces);
        }
    }

    public class AnimatedSprite : Sprite
    {
        private int frame;

        public Dictionary<string, AnimationCollection> Animations { get; } = new Dictionary<string, AnimationCollection>();
        public string CurrentAnimation { get; set; }

        // Counts on, wrapping within the current animation.
        public int Frame
        {
            get { return frame; }
            set { frame = value % Animations[CurrentAnimation].Count; }
        }

        public override Surface Surface
        {
            get { return Animations[CurrentAnimation][frame % Animations[CurrentAnimation].Count]; }
        }
    }

    // Draws its text in one colour on TransparentColor, wrapped to TextWidth pixels when that is set.
    public class TextSprite : Sprite
    {
        private string text;
        private Font font;
        private Color color;
        private int textWidth;

        /// <summary>
        /// antiAlias is ignored in this stub, and text is always drawn with TTF_RenderText_Solid,
        /// without smoothing; SdlDotNet's TextSprite draws smoothed text when it is true.
        /// </summary>
        public TextSprite(string text, Font font, Color color, bool antiAlias, Point position)
        {
            this.text = text;
            this.font = font;
            this.color = color;
            Position = position;
            Render();
        }

        public int TextWidth
        {
            get { return textWidth; }
            set { textWidth = value; Render(); }
        }

        private int Measure(string line)
        {
            int w, h;
            SdlTtf.TTF_SizeUNICODE(font.Handle, line, out w, out h);
            return w;
        }

        private void Render()
        {
            List<string> lines = new List<string>();
            foreach (string word in text.Split(' '))
            {
                if (lines.Count > 0 && (textWidth <= 0 || Measure(lines[lines.Count - 1] + " " + word) <= textWidth))
                    lines[lines.Count - 1] += " " + word;
                else
                    lines.Add(word);
            }

            int width = textWidth;
            if (width <= 0)
                foreach (string line in lines) width = System.Math.Max(width, Measure(line));
            int skip = SdlTtf.TTF_FontLineSkip(font.Handle);
            Surface = new Surface(Surface.Create(width, skip * lines.Count));
            Surface.Fill(TransparentColor);
            for (int i = 0; i < lines.Count; i++)
            {
                Surface line = new Surface(SdlTtf.TTF_RenderText_Solid(font.Handle, lines[i], new Sdl.SDL_Color(color.R, color.G, color.B)));
                if (line.Handle == System.IntPtr.Zero) continue;
                Surface.Blit(line, new Point(0, i * skip));
                line.Dispose();
            }
        }
    }
}
