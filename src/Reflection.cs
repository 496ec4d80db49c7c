/*
 * A keyboard-driven sprite that walks, falls under gravity and collides against the collidable
 * sprites of its own level. It stays inert until the player overlaps a region below it. Each tick,
 * Update(TickEventArgs) runs activation, then horizontal input, then gravity, then a
 * pixel-by-pixel push-out. Update(KeyboardEventArgs) handles jumping, spawning clouds and
 * resetting to the level spawn. Position lives in the floats realX/realY, and the integer X/Y are
 * rewritten from them after every move.
 */
using System;
using System.Text;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Sprites;
using SdlDotNet.Input;
using System.Drawing;
using SdlDotNet.Audio;

namespace OneOfAKind
{
	public class Reflection : AnimatedSprite
	{
		/// <summary>
		/// Added to yVelocity every tick, so a jump starting at -4.25 keeps rising for 21 ticks
		/// (-4.25 + 21 × 0.2 = -0.05).
		/// </summary>
		private const float playerGravity = 0.2f;
		private const float moveSpeed = 2f;
		private const float jumpVelocity = 4.25f;
		/// <summary>
		/// The frame advances once every 5 ticks.
		/// </summary>
		private const int animationRate = 5;
		private const int cloudDistance = 12;
		/// <summary>
		/// Activate shifts a copy of this sprite's rectangle down by this many pixels and tests it
		/// against the player.
		/// </summary>
		private const int activateOffset = 240;

		/// <summary>
		/// Only sprites within 40 pixels on both axes reach the IntersectsWith test.
		/// </summary>
		private const int CollisionCheckMargin = 40;

		/// <summary>
		/// Index into OneOfAKind.Levels; collisions and respawn use this level, and activation
		/// requires it to be the current one.
		/// </summary>
		private int level;

		/// <summary>
		/// Set once by Activate and cleared only by the Escape/R reset; walking and jumping require
		/// it.
		/// </summary>
		private bool active = false;
		/// <summary>
		/// When set, arrow keys only turn the sprite, and Space/Return spawn clouds even while
		/// inactive.
		/// </summary>
		private bool endGame;

		/// <summary>
		/// Pixels per tick, with negative values meaning upward.
		/// </summary>
		private float yVelocity = 0;
		private int animationCounter = 0;
		private bool facingRight = true;

		/// <summary>
		/// Holds fractional position, so sub-pixel moves accumulate instead of being lost to the
		/// integer X/Y.
		/// </summary>
		public float realX;
		public float realY;

		/// <summary>
		/// Static, so the sounds load once and are shared by every instance.
		/// </summary>
		private static Sound magicSound = new Sound("sfx/magic.ogg");
		private static Sound respawnSound = new Sound("sfx/respawn.ogg");
		private static Sound jumpSound = new Sound("sfx/jump.ogg");
		private static Sound stepSound = new Sound("sfx/step.ogg");

		/// <summary>
		/// Builds six single-image animations from indices 0–5 of one 12×20 sheet: left
		/// idle/walk/jump, then right idle/walk/jump. The sprite starts facing right, idle and
		/// inactive.
		/// </summary>
		public Reflection(Point coords, int level, bool endGame)
		{
			this.endGame = endGame;
			this.level = level;

			realX = coords.X;
			realY = coords.Y;

			X = (int)realX;
			Y = (int)realY;

			SurfaceCollection idleleft = new SurfaceCollection();
			idleleft.Add("img/reflection.png", new Size(12, 20), 0);
			foreach (Surface sf in idleleft)
			{
				sf.Convert(Video.Screen);
			}
			AnimationCollection idleLeftAnimation = new AnimationCollection();
			idleLeftAnimation.Add(idleleft);

			SurfaceCollection walkleft = new SurfaceCollection();
			walkleft.Add("img/reflection.png", new Size(12, 20), 1);
			AnimationCollection walkLeftAnimation = new AnimationCollection();
			walkLeftAnimation.Add(walkleft);

			SurfaceCollection jumpleft = new SurfaceCollection();
			jumpleft.Add("img/reflection.png", new Size(12, 20), 2);
			AnimationCollection jumpLeftAnimation = new AnimationCollection();
			jumpLeftAnimation.Add(jumpleft);

			SurfaceCollection idleright = new SurfaceCollection();
			idleright.Add("img/reflection.png", new Size(12, 20), 3);
			AnimationCollection idleRightAnimation = new AnimationCollection();
			idleRightAnimation.Add(idleright);

			SurfaceCollection walkright = new SurfaceCollection();
			walkright.Add("img/reflection.png", new Size(12, 20), 4);
			AnimationCollection walkRightAnimation = new AnimationCollection();
			walkRightAnimation.Add(walkright);

			SurfaceCollection jumpright = new SurfaceCollection();
			jumpright.Add("img/reflection.png", new Size(12, 20), 5);
			AnimationCollection jumpRightAnimation = new AnimationCollection();
			jumpRightAnimation.Add(jumpright);

			Animations.Add("idleleft", idleLeftAnimation);
			Animations.Add("walkleft", walkLeftAnimation);
			Animations.Add("jumpleft", jumpLeftAnimation);

			Animations.Add("idleright", idleRightAnimation);
			Animations.Add("walkright", walkRightAnimation);
			Animations.Add("jumpright", jumpRightAnimation);

			CurrentAnimation = "idleright";

			Transparent = true;
			// Magenta pixels of the sheet are drawn as transparent.
			TransparentColor = Color.FromArgb(255, 0, 255);

			realX = coords.X;
			realY = coords.Y;

			X = (int)realX;
			Y = (int)realY;

			yVelocity = 0;
			facingRight = true;

			active = false;

			CurrentAnimation = "idleright";
		}

		/// <summary>
		/// Probes one pixel below by moving Y down and back; Y must be restored before returning or
		/// the sprite would drift down one pixel per call.
		/// </summary>
		private bool IsOnGround()
		{
			Y = Y + 1;
			bool result = CollidingWithSomething();
			Y = Y - 1;

			return result;
		}

		/// <summary>
		/// Returns on the first match; an empty level yields false. This class is not Collidable,
		/// so it never matches itself.
		/// </summary>
		private bool CollidingWithSomething()
		{
			foreach (Sprite s in OneOfAKind.Levels[level].Sprites)
			{
				if (s is Collidable && ((Collidable)s).Colliding() && Math.Abs(s.X - X) < CollisionCheckMargin && Math.Abs(s.Y - Y) < CollisionCheckMargin && s.IntersectsWith(this))
				{
					return true;
				}
			}
			return false;
		}

		public void Activate()
		{
			// Once active, there is no further check until a reset.
			if (level != OneOfAKind.CurrentLevelIndex || active)
			{
				return;
			}
			// Rectangle is a struct, so rect is a copy; shifting it never moves the sprite.
			Rectangle rect = Rectangle;
			Rectangle playerRect = OneOfAKind.Player.Rectangle;
			rect.Y += activateOffset;
			if (rect.IntersectsWith(playerRect))
			{
				active = true;
			}
		}

		public override void Update(TickEventArgs args)
		{
			base.Update(args);

			Activate();

			if (active)
			{
				// Holding both arrows cancels out and falls through to idle.
				if (Keyboard.IsKeyPressed(Key.RightArrow) && !Keyboard.IsKeyPressed(Key.LeftArrow))
				{
					facingRight = true;
					realX = realX + moveSpeed;
					X = (int)realX;
					// Backs out one pixel at a time; moving 2 px into a wall backs out 1–2 px and
					// leaves the sprite flush against it.
					while (CollidingWithSomething())
					{
						realX = realX - 1;
						X = (int)realX;
					}
					CurrentAnimation = "walkright";
				}
				else if (Keyboard.IsKeyPressed(Key.LeftArrow) && !Keyboard.IsKeyPressed(Key.RightArrow))
				{
					facingRight = false;
					realX = realX - moveSpeed;
					X = (int)realX;
					while (CollidingWithSomething())
					{
						realX = realX + 1;
						X = (int)realX;
					}
					CurrentAnimation = "walkleft";
				}
				else
				{
					if (facingRight)
					{
						CurrentAnimation = "idleright";
					}
					else
					{
						CurrentAnimation = "idleleft";
					}
				}
			}
			// Turning only: realX is not changed here.
			if (endGame)
			{
				if (Keyboard.IsKeyPressed(Key.RightArrow) && !Keyboard.IsKeyPressed(Key.LeftArrow))
				{
					facingRight = true;
					CurrentAnimation = "idleright";
				}
				else if (Keyboard.IsKeyPressed(Key.LeftArrow) && !Keyboard.IsKeyPressed(Key.RightArrow))
				{
					facingRight = false;
					CurrentAnimation = "idleleft";
				}
				else
				{
					if (facingRight)
					{
						CurrentAnimation = "idleright";
					}
					else
					{
						CurrentAnimation = "idleleft";
					}
				}
			}
			// Being airborne overrides the walk or idle animation chosen above.
			if (!IsOnGround())
			{
				if (facingRight)
				{
					CurrentAnimation = "jumpright";
				}
				else
				{
					CurrentAnimation = "jumpleft";
				}
			}

			// Gravity applies even when standing. Velocity builds until the truncated Y enters the
			// floor, then the loop lifts the sprite back and zeroes it.
			yVelocity = yVelocity + playerGravity;
			realY = realY + yVelocity;
			Y = (int)realY;

			bool hitSomething = false;
			while (CollidingWithSomething())
			{
				hitSomething = true;
				// Rising pushes down out of a ceiling; falling or resting pushes up out of a
				// floor.
				if (yVelocity < 0)
				{
					realY = realY + 1;
				}
				else
				{
					realY = realY - 1;
				}
				Y = (int)realY;
			}
			if (hitSomething)
			{
				yVelocity = 0;
			}

			X = (int)realX;
			Y = (int)realY;

			animationCounter++;
			if (animationCounter >= animationRate)
			{
				Frame = Frame + 1;
				animationCounter = 0;
			}
		}

		public override void Update(KeyboardEventArgs args)
		{
			base.Update(args);

			if (args.Key == Key.UpArrow && active)
			{
				// Jumping works only from the ground, so pressing Up mid-air does nothing.
				if (IsOnGround())
				{
					yVelocity = -jumpVelocity;
					// The sound is skipped when no mixer channel is free.
					if (Mixer.FindAvailableChannel() > -1)
					{
						jumpSound.Volume = 8;
						jumpSound.Play();
					}
				}
			}
			else if ((args.Key == Key.Space || args.Key == Key.Return) && (active || endGame))
			{
				// The cloud spawns 12 px ahead of the center in the facing direction: center X 106
				// facing left gives 94.
				Point cloudCreatePoint = Center;
				if (facingRight)
				{
					cloudCreatePoint.X = cloudCreatePoint.X + cloudDistance;
				}
				else
				{
					cloudCreatePoint.X = cloudCreatePoint.X - cloudDistance;
				}
				AloneCloud cloud = new AloneCloud(cloudCreatePoint, OneOfAKind.CurrentLevel(), true);
				OneOfAKind.CurrentLevel().Sprites.Add(cloud);
			}
			else if (args.Key == Key.Escape || args.Key == Key.R)
			{
				// Returns to the level's spawn, still and inactive, so the player must approach
				// again to reactivate it.
				realX = OneOfAKind.Levels[level].ReflectionSpawn.X;
				realY = OneOfAKind.Levels[level].ReflectionSpawn.Y;

				X = (int)realX;
				Y = (int)realY;

				yVelocity = 0;
				facingRight = true;

				active = false;

				CurrentAnimation = "idleright";
			}
		}
	}
}
