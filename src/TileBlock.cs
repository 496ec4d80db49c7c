/*
 * An invisible solid tile placed at grid coordinates scaled by Constants.TileSize; Colliding
 * always returns true, so it always blocks.
 */
using SdlDotNet.Graphics.Sprites;
using SdlDotNet.Graphics;

namespace OneOfAKind
{
	public class TileBlock : Sprite, Collidable
	{
		public TileBlock(int x, int y)
		{
			this.X = x * Constants.TileSize;
			this.Y = y * Constants.TileSize;
			this.Surface = new Surface("img/tile_block.png");
			this.Visible = false;
		}

		public bool Colliding()
		{
			return true;
		}
	}
}
