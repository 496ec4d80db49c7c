/*
 * A wall or block sprite that joins a colour group through its disappear key and switches between
 * a solid image and a disappeared image.
 */
using System.Drawing;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;

namespace OneOfAKind {
  public class ColorWall : Sprite, Collidable, Disappearable {
    private string disappearKey;
    private bool visible = true;
    private string visibleImage;
    private string disappearImage;
    
    public ColorWall(Point location, string disappearKey, string image, string disappearImage) : base(image) {
      Position = location;
      this.disappearKey = disappearKey;
      this.visibleImage = image;
      this.disappearImage = disappearImage;
    }
    
    public string DisappearKey() {
      return disappearKey;
    }
    
    public bool IsVisible() { return visible; }
    
    /// <summary>
    /// Loads the matching image file again on every call and replaces the surface.
    /// </summary>
    public void SetVisible(bool visible) { 
      this.visible = visible; 
      if (visible) {
        Surface = new Surface(visibleImage);
      } else {
        Surface = new Surface(disappearImage);
      }
    }
    
    /// <summary>
    /// Only a visible wall reports itself as colliding, so hidden walls report no collision.
    /// </summary>
    public bool Colliding() { return visible; }
  }
}
