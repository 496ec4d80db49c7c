/*
 * Builds a level from a small bitmap in which each pixel is one tile, turning known colours into
 * blocks, colour walls and reflections. It holds the resulting sprites along with a backdrop.
 * LoadLevel maps a zero-based level number to its files and adds the tutorial Messages for that
 * level. Each tick, Update runs every sprite except non-reflection clouds, then runs those clouds,
 * then removes any Deletable that asks to be removed; Draw blits the whole collection.
 */
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using Font = SdlDotNet.Graphics.Font;

namespace OneOfAKind {
  public class Level {
    public Surface Backdrop;
    /// <summary>
    /// Position of the last reflection pixel found in the scan; stays (0,0) if the bitmap has none.
    /// </summary>
    public Point ReflectionSpawn;
    public SpriteCollection Sprites = new SpriteCollection();
    public Level(string bitmap, string backdrop, int levelIndex) {
      Surface lvl = new Surface(bitmap);
      Backdrop = new Surface(backdrop);
      // Magenta (255,0,255) pixels of the backdrop are not drawn.
      Backdrop.Transparent = true;
      Backdrop.TransparentColor = Color.FromArgb(255, 0, 255);
      // Scans column by column with x outer, so with several reflection pixels, ReflectionSpawn
      // ends on the one with the largest x, and the lowest on screen within that column.
      for (int x = 0; x < lvl.Width; x++) {
        for (int y = 0; y < lvl.Height; y++) {
          // Tile to pixel: pixel (3,5) becomes (60,100), and a cyan wall there is placed at
          // (70,100).
          int pixX = (x * Constants.TileSize);
          int pixY = (y * Constants.TileSize);
          Color c = lvl.GetPixel(new Point(x, y));
          // Black is empty, and colours not listed add nothing. White adds a TileBlock given tile
          // rather than pixel coordinates. Full-strength colours add walls shifted 10 pixels
          // right, and half-strength ones add blocks at the tile corner, each colour and shape
          // with its own key. Mid grey and light grey add a Reflection with false and true
          // respectively, and both set ReflectionSpawn.
          if (c == Color.FromArgb(0,0,0)) continue;
          else if ( c == Color.FromArgb(255, 255, 255)) { Sprites.Add(new TileBlock(x, y)); }
          else if ( c == Color.FromArgb(0, 255, 255)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "cyan_wall", @"img/cyan_wall.png", @"img/cyan_wall_d.png")); }
          else if ( c == Color.FromArgb(0, 255, 0)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "green_wall", @"img/green_wall.png", @"img/green_wall_d.png") ); }
          else if ( c == Color.FromArgb(255, 0, 0)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "red_wall", @"img/red_wall.png", @"img/red_wall_d.png") ); }
          else if ( c == Color.FromArgb(0, 0, 255)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "blue_wall", @"img/blue_wall.png", @"img/blue_wall_d.png") );}
          else if ( c == Color.FromArgb(255, 255, 0)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "yellow_wall", @"img/yellow_wall.png", @"img/yellow_wall_d.png")); }
          else if ( c == Color.FromArgb(255, 0, 255)) { Sprites.Add(new ColorWall(new Point(pixX+10, pixY), "purple_wall", @"img/purple_wall.png", @"img/purple_wall_d.png") ); }
          else if ( c == Color.FromArgb(0, 128, 128)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "cyan_block", @"img/cyan_block.png", @"img/cyan_block_d.png")); }
          else if ( c == Color.FromArgb(0, 128, 0)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "green_block", @"img/green_block.png", @"img/green_block_d.png") ); }
          else if ( c == Color.FromArgb(128, 0, 0)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "red_block", @"img/red_block.png", @"img/red_block_d.png") ); }
          else if ( c == Color.FromArgb(0, 0, 128)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "blue_block", @"img/blue_block.png", @"img/blue_block_d.png") );}
          else if ( c == Color.FromArgb(128, 128, 0)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "yellow_block", @"img/yellow_block.png", @"img/yellow_block_d.png")); }
          else if ( c == Color.FromArgb(128, 0, 128)) { Sprites.Add(new ColorWall(new Point(pixX, pixY), "purple_block", @"img/purple_block.png", @"img/purple_block_d.png") ); }
          else if ( c == Color.FromArgb(128, 128, 128)) { Sprites.Add(new Reflection(new Point(pixX, pixY), levelIndex, false)); ReflectionSpawn = new Point(pixX, pixY); }
          else if ( c == Color.FromArgb(192, 192, 192)) { Sprites.Add(new Reflection(new Point(pixX, pixY), levelIndex, true)); ReflectionSpawn = new Point(pixX, pixY); }
        }
      }
      // The level bitmap is only needed during the scan, so its surface is released here.
      lvl.Dispose();
    }
    
    /// <summary>
    /// Shared by every Message that LoadLevel creates.
    /// </summary>
    public static Font textFont = new Font(@"fnt/font.ttf", 10);
    
    /// <summary>
    /// number is zero-based: 0 loads lvl/level1.png and lvl/level1_backdrop.png and gets the case 1
    /// messages.
    /// </summary>
    public static Level LoadLevel(int number) {
      Level lvl = new Level(@"lvl/level" + (number+1) + ".png", @"lvl/level" + (number+1) + "_backdrop.png", number);
      // The fifth Message argument is the player x position at which it starts to show, and the
      // sixth is its wrap width; passing number makes it start only in this level. Level 17, and
      // any number outside 1 to 17, gets no messages.
      switch (number + 1) {
        case 1:
          lvl.Sprites.Add( new Message("I can move Left and Right using the arrow keys.", textFont, Color.White, new Point(100, 80), 50, 200, number) );
          lvl.Sprites.Add( new Message("This is not very special.", textFont, Color.White, new Point(400, 90), 300, 200, number) );
          break;
        case 2:
          lvl.Sprites.Add( new Message("I can jump by pressing Up.", textFont, Color.White, new Point(100, 90), 50, 200, number) );
          lvl.Sprites.Add( new Message("This, too, is not very special.", textFont, Color.White, new Point(380, 90), 300, 200, number) );
          break;
        case 3:
          lvl.Sprites.Add( new Message("These jumps look tricky.", textFont, Color.White, new Point(90, 90), 30, 200, number) );
          lvl.Sprites.Add( new Message("Thankfully, I can press Escape to try again.", textFont, Color.White, new Point(340, 90), 160, 400, number) );
          break;
        case 4:
          lvl.Sprites.Add( new Message("Each room I find is different.", textFont, Color.White, new Point(90, 90), 50, 200, number) );
          lvl.Sprites.Add( new Message("I am good at noticing what makes things unique.", textFont, Color.White, new Point(385, 80), 300, 200, number) );
          break;
        case 5:
          lvl.Sprites.Add( new Message("These two blocks may seem the same to you.", textFont, Color.White, new Point(80, 80), 50, 200, number) );
          lvl.Sprites.Add( new Message("But when I press Space, I can see that each one is one of a kind.", textFont, Color.White, new Point(380, 80), 300, 200, number) );
          break;
        case 6:
          lvl.Sprites.Add( new Message("I can find what is special about anything.", textFont, Color.White, new Point(80, 80), 50, 200, number) );
          lvl.Sprites.Add( new Message("No matter what shape, size, or color.", textFont, Color.White, new Point(380, 80), 300, 200, number) );
          break;
        case 7:
          lvl.Sprites.Add( new Message("This puzzle looks familiar.", textFont, Color.White, new Point(90, 90), 50, 300, number) );
          lvl.Sprites.Add( new Message("But I know that it is special in its own way.", textFont, Color.White, new Point(370, 80), 300, 200, number) );
          break;
        case 8:
          lvl.Sprites.Add( new Message("Sometimes it may surprise you to realize something is special.", textFont, Color.White, new Point(200, 40), 50, 200, number) );
          break;
        case 9:
          lvl.Sprites.Add( new Message("Other times, you may have to try harder to notice it.", textFont, Color.White, new Point(110, 30), 50, 200, number) );
          break;
        case 10:
          lvl.Sprites.Add( new Message("Sometimes it can help to look at something from both sides.", textFont, Color.White, new Point(90, 50), 50, 300, number) );
          break;
        case 11:
          lvl.Sprites.Add( new Message("But...once you see something in a certain light, you may not be able to approach it in the same way again.", textFont, Color.White, new Point(165, 40), 50, 300, number) );
          break;
        case 12:
          lvl.Sprites.Add( new Message("Then, perhaps it is better to simply not look at some things at all.", textFont, Color.White, new Point(170, 40), 50, 300, number) );
          break;
        case 13:
          lvl.Sprites.Add( new Message("There is a reflection of me now.  It is special too.", textFont, Color.White, new Point(80, 200), 50, 200, number) );
          lvl.Sprites.Add( new Message("It can do things that I cannot.", textFont, Color.White, new Point(360, 210), 200, 300, number) );
          break;
        case 14:
          lvl.Sprites.Add( new Message("Sometimes I think that my reflection is capable of handling more than I am.", textFont, Color.White, new Point(140, 260), 50, 300, number) );
          break;
        case 15:
          lvl.Sprites.Add( new Message("At times, I even feel like it is being rewarded.", textFont, Color.White, new Point(140, 260), 50, 200, number) );
          break;
        case 16:
          lvl.Sprites.Add( new Message("There is definitely nothing special about me.", textFont, Color.White, new Point(170, 260), 50, 200, number) );
          break;
        case 17:
          break;
      }
      return lvl;
    }
    public void Draw(Surface dest) {
      // Blits every sprite in the collection, including hidden walls, which show their disappeared
      // image.
      dest.Blit(Sprites);
    }
    
    public void Update(TickEventArgs eventArgs) {
      // Count is read on each iteration, so if a sprite's Update adds to Sprites, the new sprite
      // is reached in the same pass.
      for (int i = 0; i < Sprites.Count; i++) {
        if (Sprites[i] is AloneCloud && !((AloneCloud)Sprites[i]).Reflection) continue;
        Sprites[i].Update(eventArgs); 
      }
      
      // Non-reflection clouds run last, so their overlap and ending checks see every other sprite
      // already updated this tick.
      for (int i = 0; i < Sprites.Count; i++) {
        if (Sprites[i] is AloneCloud && !((AloneCloud)Sprites[i]).Reflection) { 
          Sprites[i].Update(eventArgs); 
        }
      }
      
      // Walks backwards so RemoveAt does not shift items not yet visited; removing index 5 leaves
      // indices 0 to 4 in place.
      for (int i = Sprites.Count-1; i >= 0; i--) {
        if (Sprites[i] is Deletable && ((Deletable)Sprites[i]).ShouldDelete())
          Sprites.RemoveAt(i);
      }
    }
  }
}
