/*
 * Controls the player character. Key state is polled each update step for walking and gravity,
 * while key presses trigger jumping, placing clouds and respawning. Position is kept in the floats
 * realX and realY and copied, truncated, into the sprite's integer X and Y, which the collision
 * tests use. Overlaps with the current level's collidable sprites are resolved by backing off one
 * pixel at a time.
 */
using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using System.Drawing;
using System;
using System.Collections.Generic;
using SdlDotNet.Audio;

namespace OneOfAKind
{
	public class Player : AnimatedSprite
	{
		private const float playerGravity = 0.2f;
		private const float moveSpeed = 2;
		private const float jumpVelocity = 4.25f;
		private const int animationRate = 5;
		/// <summary>
		/// Horizontal offset in pixels from the player's centre at which a new cloud is placed.
		/// </summary>
		private const int cloudDistance = 12;
		/// <summary>
		/// Only sprites within this many pixels on both axes get the rectangle intersection test.
		/// </summary>
		private const int CollisionCheckMargin = 40;
		private static Sound magicSound = new Sound("sfx/magic.ogg");
		private static Sound respawnSound = new Sound("sfx/respawn.ogg");
		private static Sound jumpSound = new Sound("sfx/jump.ogg");
		private static Sound stepSound = new Sound("sfx/step.ogg");
		
		private float yVelocity = 0;
		private bool facingRight = true;
		private int animationCounter = 0;
		/// <summary>
		/// Sub-pixel position. Any code that moves the player, including level changes in
		/// OneOfAKind, must also reset X and Y from it.
		/// </summary>
		public float realX = 0;
		public float realY = 0;

		/// <summary>
		/// Builds six single-frame animations from frames 0 to 5 of the 12 by 20 sheet and treats
		/// magenta as transparent.
		/// </summary>
		public Player(Point coords)
		{
			realX = coords.X;
			realY = coords.Y;
			this.X = (int)realX;
			this.Y = (int)realY;
			
			SurfaceCollection idleright = new SurfaceCollection();
			idleright.Add("img/player.png", new Size(12, 20), 0);
			AnimationCollection idleRightAnimation = new AnimationCollection();
			idleRightAnimation.Add(idleright);
			
			SurfaceCollection walkright = new SurfaceCollection();
			walkright.Add("img/player.png", new Size(12, 20), 1);
			AnimationCollection walkRightAnimation = new AnimationCollection();
			walkRightAnimation.Add(walkright);
			
			SurfaceCollection jumpright = new SurfaceCollection();
			jumpright.Add("img/player.png", new Size(12, 20), 2);
			AnimationCollection jumpRightAnimation = new AnimationCollection();
			jumpRightAnimation.Add(jumpright);
			
			SurfaceCollection idleleft = new SurfaceCollection();
			idleleft.Add("img/player.png", new Size(12, 20), 3);
			AnimationCollection idleLeftAnimation = new AnimationCollection();
			idleLeftAnimation.Add(idleleft);
			
			SurfaceCollection walkleft = new SurfaceCollection();
			walkleft.Add("img/player.png", new Size(12, 20), 4);
			AnimationCollection walkLeftAnimation = new AnimationCollection();
			walkLeftAnimation.Add(walkleft);
			
			SurfaceCollection jumpleft = new SurfaceCollection();
			jumpleft.Add("img/player.png", new Size(12, 20), 5);
			AnimationCollection jumpLeftAnimation = new AnimationCollection();
			jumpLeftAnimation.Add(jumpleft);

			Animations.Add("idleleft", idleLeftAnimation);
			Animations.Add("walkleft", walkLeftAnimation);
			Animations.Add("jumpleft", jumpLeftAnimation);
			Animations.Add("idleright", idleRightAnimation);
			Animations.Add("walkright", walkRightAnimation);
			Animations.Add("jumpright", jumpRightAnimation);

			this.CurrentAnimation = "idleright";
			
			this.Transparent = true;
			this.TransparentColor = Color.FromArgb(255, 0, 255);
		}

		private bool IsOnGround()
		{
			// Tests one pixel below the current position and then restores Y. Standing on a
			// surface therefore counts as on ground without overlapping it.
			this.Y ++;
			bool result = CollidingWithSomething();
			this.Y --;
			return result;
		}

		private bool CollidingWithSomething()
		{
			foreach (Sprite sprite in OneOfAKind.CurrentLevel().Sprites)
			{
				// Only Collidable sprites that report Colliding are considered. The distance test
				// skips far sprites before the rectangle check.
				if (sprite is Collidable && ((Collidable)sprite).Colliding() && Math.Abs(sprite.X-this.X) < CollisionCheckMargin && Math.Abs(sprite.Y-this.Y) < CollisionCheckMargin && sprite.IntersectsWith(this))
					return true;
			}

			return false;
		}

		public override void Update(TickEventArgs args)
		{
			base.Update(args);

			// Holding both arrows or neither leaves the player idle. A step moves 2 pixels, then
			// backs off one pixel at a time until nothing overlaps, so the player ends up flush
			// against a wall.
			if (Keyboard.IsKeyPressed(Key.RightArrow) && !Keyboard.IsKeyPressed(Key.LeftArrow))
			{
				facingRight = true;
				realX += moveSpeed;
				X = (int)realX;

				while (CollidingWithSomething())
				{
					realX -= 1;
					X = (int)realX;
				}

                this.CurrentAnimation = "walkright";
			}
			else if (Keyboard.IsKeyPressed(Key.LeftArrow) && !Keyboard.IsKeyPressed(Key.RightArrow))
			{
				facingRight = false;
				realX -= moveSpeed;
				X = (int)realX;

				while (CollidingWithSomething())
				{
					realX += 1;
					X = (int)realX;
				}

                this.CurrentAnimation = "walkleft";
			}
            else
			{
				if (facingRight)
                    this.CurrentAnimation = "idleright";
				else
					this.CurrentAnimation = "idleleft";
			}

			// Any step taken off the ground shows the jump pose, overriding walk or idle.
			if (!IsOnGround())
			{
				if (facingRight)
					this.CurrentAnimation = "jumpright";
				else
					this.CurrentAnimation = "jumpleft";
			}

			// Gravity adds 0.2 per step. A jump starting at -4.25 rises for about 21 steps before
			// the velocity turns positive.
			yVelocity += playerGravity;
			realY += yVelocity;
			Y = (int)realY;

			bool hit = false;

			// Pushes the player out opposite to the direction of travel, one pixel at a time. Any
			// contact, floor or ceiling, zeroes the vertical speed.
			while (CollidingWithSomething())
			{
				hit = true;
				
				if (yVelocity < 0)
				{
					realY += 1;
				}
				else
				{
					realY -= 1;
				}
				Y = (int)realY;
			}

			if (hit)
				yVelocity = 0;

			X = (int)realX;
			Y = (int)realY;

			animationCounter++;

			// Advances the frame once every 5 update steps.
			if (animationCounter >= animationRate)
			{
				this.Frame += 1;
				animationCounter = 0;
			}
		}

		public override void Update(KeyboardEventArgs args)
		{
			base.Update(args);

			// if jumping
			if (args.Key == Key.UpArrow)
			{
				// Jumping is only allowed while standing on something.
				if (IsOnGround())
				{
					yVelocity = -jumpVelocity;

					if (Mixer.FindAvailableChannel() > -1)
					{
						jumpSound.Volume = 16;
						jumpSound.Play();
					}
				}
			}
			// if creating a cloud
			else if (args.Key == Key.Space || args.Key == Key.Return)
			{
				// The cloud appears 12 pixels ahead of the centre in the facing direction and is
				// added to the current level's sprites.
				Point coords = Center;
				if (facingRight)
				{
					coords.X += cloudDistance;
				}
				else
				{
					coords.X -= cloudDistance;
				}

				AloneCloud newCloud = new AloneCloud(coords, OneOfAKind.CurrentLevel(), false);
				OneOfAKind.CurrentLevel().Sprites.Add(newCloud);

				if (Mixer.FindAvailableChannel() > -1)
				{
					magicSound.Volume = 64;
					magicSound.Play();
				}
			}
			// if respawning
			else if (args.Key == Key.Escape || args.Key == Key.R)
			{
				// Respawn returns to the point where the current level was entered and triggers
				// the screen flash. It removes every AloneCloud and makes every Disappearable
				// visible again.
				realX = OneOfAKind.LevelSpawnPointX;
				realY = OneOfAKind.LevelSpawnPointY;
				this.X = (int)realX;
				this.Y = (int)realY;
				this.yVelocity = 0;

				OneOfAKind.ScreenFlash();

				// The loop runs backwards so that removals do not shift sprites it has not yet
				// visited.
				for (int i = OneOfAKind.CurrentLevel().Sprites.Count-1; i >= 0; i--)
				{
					Sprite s = OneOfAKind.CurrentLevel().Sprites[i];
					if (s is AloneCloud)
					{
						OneOfAKind.CurrentLevel().Sprites.Remove(s);
					}
					if (s is Disappearable)
					{
						((Disappearable)s).SetVisible(true);
					}
				}

                if (Mixer.FindAvailableChannel() > -1)
                {
                    respawnSound.Volume = 64;
                    respawnSound.Play();
                }
			}
		}
	}
}
