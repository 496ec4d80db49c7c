/*
 * Text that stays invisible until the player first reaches startPoint on its own level. It then
 * fades in by fadeRate alpha per update, and fades out the same way once FadeOut is called.
 */
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using Font = SdlDotNet.Graphics.Font;

namespace OneOfAKind {
  public class Message : TextSprite {
    /// <summary>
    /// At 3 per update, going from 0 to 255 takes 85 updates.
    /// </summary>
    private const int fadeRate = 3;

    private bool started;
    private float startPoint;
    private int level;
    private bool fadeout;
    public Message(string text, Font font, Color color, Point position, float startPoint, int width, int level) : base(text, font, color, false, position) {
      TextWidth = width;
      Transparent = true;
      AlphaBlending = true;
      Alpha = 0;
      this.startPoint = startPoint;
      this.level = level;
    }
    
    public override void Update(TickEventArgs args) {
      base.Update(args);
      if (started) {
        // fade text
        int a = 0;
        if (fadeout) {
          a = Alpha - fadeRate;
        } else {
          a = Alpha + fadeRate;
        }
        
        // Clamping in int before the byte cast stops wraparound: without it, 254+3 would give 257,
        // which becomes 1.
        if (a > 255) a = 255;
        if (a < 0) a = 0;
        Alpha = (byte) a;
      } else {
        // The level check keeps a message from starting while the player is in another level; once
        // started, it stays started.
        if ((OneOfAKind.Player.realX >= startPoint) && (OneOfAKind.CurrentLevelIndex == level)) {
          started = true;
        }
      }
    }
    
    public void FadeOut() {
      fadeout = true;
    }
  }
}
