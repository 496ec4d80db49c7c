/*
 * A mirror sprite that triggers Ending with true as soon as any cloud in the current level
 * overlaps it.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics.Sprites;
using System.Drawing;

namespace OneOfAKind {
  public class Mirror : Sprite {
    public Mirror(Point location) : base(@"img/mirror.png") {
      Position = location;
    }
    
    public override void Update(TickEventArgs args) {
      base.Update(args);
      foreach (Sprite s in OneOfAKind.CurrentLevel().Sprites) {
        if (s is AloneCloud && s.IntersectsWith(this)) {
          OneOfAKind.Ending(true);
          // Returns after the first overlapping cloud, so each update calls Ending at most once.
          return;
        }
      }
    }
  }
}
