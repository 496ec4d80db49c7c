/*
 * Fixed game-wide settings for timing, window and playfield size, tile scale and level count.
 */
using System;
using System.Drawing;

namespace OneOfAKind {
  public static class Constants {
    public const double FPS = 60.0;
    public const int WindowWidth = 640;
    public const int WindowHeight = 480;
    
    public const int PlayfieldWidth = 640;
    public const int PlayfieldHeight = 480;
    
    /// <summary>
    /// Level scales each level-bitmap pixel by this, so a 640x480 playfield fits 32 by 24 tiles.
    /// </summary>
    public const int TileSize = 20;
    public const string Version = "1.01";
    public static Point PlayerStartCoords = new Point(160, 340);
    
    public const int ScreenFlashAlpha = 192;
    public const int ScreenFlashDuration = 15;
    public const int ScreenFadeDuration = 60;
    
    /// <summary>
    /// AloneCloud treats index Levels-1 as the final level.
    /// </summary>
    public const int Levels = 17;
  }
}
