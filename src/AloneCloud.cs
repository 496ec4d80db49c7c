/*
 * A short-lived 20x20 animated cloud, centred on a point, that makes a Disappearable it overlaps
 * the only visible member of its key group. Each Update first runs the final-level ending checks.
 * Then, while the cloud is active and on its own level, it hides every other visible sprite
 * sharing the touched sprite's key, shows the touched one, and deactivates clouds over that key. A
 * successful swap flashes the screen, plays a sound and deactivates this cloud. The cloud reports
 * ShouldDelete after duration ticks, so Level.Update removes it.
 */
using System.Drawing;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;

namespace OneOfAKind {
  public class AloneCloud : AnimatedSprite, Deletable {
    /// <summary>
    /// Lifetime in Update ticks; ShouldDelete becomes true once durationTimer reaches 60.
    /// </summary>
    private const int duration = 60;
    /// <summary>
    /// The animation frame advances once every this many ticks.
    /// </summary>
    private const int animationRate = 2;
    
    /// <summary>
    /// True for clouds tied to the reflection. Level.Update updates clouds with this false only
    /// after all other sprites, and on the last level this flag decides which ending a collision
    /// triggers.
    /// </summary>
    public bool Reflection;
    
    private int durationTimer;
    private int animationTimer;
    
    private Level level;
    
    /// <summary>
    /// Cleared after a successful swap, or when any cloud's swap covers the key this cloud
    /// overlaps. An inactive cloud still animates and expires but makes no more swaps.
    /// </summary>
    private bool active = true;
    
    public AloneCloud(Point location, Level level, bool reflection) {
      Reflection = reflection;
      // Offsets by half the 20-pixel frame so the cloud is centred on location.
      X = location.X - 10;
      Y = location.Y - 10;
      this.level = level;
      SurfaceCollection frames = new SurfaceCollection();
      frames.Add(@"img/cloud.png", new Size(20, 20), 0);
      AnimationCollection animation = new AnimationCollection();
      animation.Add(frames);
      Animations.Add("cloud", animation);
      AlphaBlending = true;
      TransparentColor = Color.FromArgb(255, 0, 255);
      Transparent = true;
      this.CurrentAnimation = "cloud"; 
    }
    
    public static Sound flashSound = new Sound("sfx/disappear.ogg");
    
    /// <summary>
    /// True when any Reflection sprite in the current level overlaps the given sprite; used to keep
    /// a Disappearable under the reflection from being swapped.
    /// </summary>
    private bool IntersectsWithReflection(Sprite sprite) {
      foreach (Sprite s in OneOfAKind.CurrentLevel().Sprites) {
        if (s is Reflection && s.IntersectsWith( sprite )) {
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Returns the key of the first Disappearable in the current level that this cloud overlaps, or
    /// an empty string when it overlaps none.
    /// </summary>
    public string IntersectingWith() {
      foreach (Sprite s in OneOfAKind.CurrentLevel().Sprites) {
        if (s is Disappearable && this.IntersectsWith( s )) {
          return ((Disappearable)s).DisappearKey();
        }
      }
      return string.Empty;
    }
	
    public override void Update(TickEventArgs args) {
      base.Update(args);
      
      bool flash = false;
      // Ending checks run only on the final level (index Levels-1, which is 16 with 17 levels) and
      // only until EndGame is set.
      if (OneOfAKind.CurrentLevelIndex == Constants.Levels-1 && !OneOfAKind.EndGame) {
        foreach (Sprite s in OneOfAKind.CurrentLevel().Sprites) {
          if (s is Reflection && !this.Reflection && this.IntersectsWith(s)) {
            OneOfAKind.Ending(true);
          }
        }
        if (Reflection && this.IntersectsWith(OneOfAKind.Player)) {
          OneOfAKind.Ending(false);
        }
      }
        
      // Clouds left over from another level, or already spent, skip the swap logic.
      if (this.active && ( level == OneOfAKind.CurrentLevel() )) {
        foreach (Sprite s in OneOfAKind.CurrentLevel().Sprites) {
          if (s is Disappearable && this.IntersectsWith(s)) {
            string key = ((Disappearable)s).DisappearKey();
            foreach (Sprite s2 in OneOfAKind.CurrentLevel().Sprites) {
              if (s == s2) {
                continue;
              }
              // A swap needs another visible sprite with the same key, and the touched sprite must
              // not overlap the player or a reflection. For example, touching one of two red_wall
              // tiles hides the other and makes this one visible.
              if (s2 is Disappearable && ((Disappearable)s2).DisappearKey() == key && ((Disappearable)s2).IsVisible() && !s.IntersectsWith(OneOfAKind.Player) && !IntersectsWithReflection(s) ) {
                
                ((Disappearable)s2).SetVisible(false);
                
                flash = true;
                
                ((Disappearable)s).SetVisible(true);
                
                // Deactivates every cloud over the same non-empty key, this one included, so other
                // clouds touching that group make no further swaps.
                foreach (Sprite s3 in OneOfAKind.CurrentLevel().Sprites) {
                  if ( s3 is AloneCloud && ((AloneCloud)s3).IntersectingWith() == key && key != string.Empty) {
                    ((AloneCloud)s3).active = false;
                  }
                }
              }
            }
          }
        }
      }
      
      if (flash) {
        OneOfAKind.ScreenFlash();
        // The sound plays only if the mixer reports a free channel; otherwise it is skipped.
        if (Mixer.FindAvailableChannel() > -1) {
          flashSound.Volume = 64;
          flashSound.Play();
        }
        active = false;
      }
      
      durationTimer++;
      animationTimer++;
      
      // For the first 30 ticks the cloud is fully opaque.
      if (durationTimer < 30) {
        Alpha = 255;
      } else {
        Alpha = (byte) ((255f) * (1 - ((durationTimer - duration)*2)/(float)duration));
      }
      
      // With animationRate 2, Frame advances on ticks 2, 4, 6 and so on.
      if (animationTimer >= animationRate) {
        Frame++;
        animationTimer = 0;
      }
    }
    
    public void MarkForDeletion() {}
    
    /// <summary>
    /// Level.Update removes the cloud once this is true, after 60 updates.
    /// </summary>
    public bool ShouldDelete() { return durationTimer >= duration; }
  }
}
