using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace madstick
{
	class Puck
	{
		// textura
		Texture2D texture;
		// zvuky
		SoundBank sounds;
		
		// rychlost puku
		Vector2 speed;
		// pozice puku
		Vector2 position;
		// hrac, ktery ma puk
		// pokud je holder == null,
		// hrac puk nedrzi
		Player holder;
		
		public Vector2 Position {
			get { return position; }
			set { position = value; }
		}
		public Vector2 Speed {
			get { return speed; }
			set { speed = value; }
		}
		public Player Holder {
			get { return holder; }
			set { holder = value; }
		}
		
		public Puck( ContentManager content, SoundBank sounds )
		{
			// nactu texturu
			texture = content.Load<Texture2D>("content/puck");
			this.sounds = sounds;
			// Starts still, at the origin, loose.
			speed = Vector2.Zero;
			position = Vector2.Zero;
			holder = null;
		}
		
		// aktualizace pozice
		public void Update()
		{
			// Speed loses 1% per update: after 100 updates about 37% remains.
			speed *= 0.99f;
			position += speed;
		}
		
		// kolize se stenou
		// vraci cislo oznamujici strelu do branky
		// vrati 0, pokud strela neni
		// vrati 1, pokud je vystrel do leve branky
		// vrati 2, pokud je vystrel do prave branky
		public int Collide()
		{
			// rozmery hriste
			Rectangle fieldRect =
				new Rectangle(100,100,1080,580);
			// rozsah pro vystrel
			float min = 283;
			// Post Y values; strict tests mean a puck level with a post is not a goal.
			float max = 496;
			
			// tyce hriste
			Vector2[] posts = new Vector2[] {
				new Vector2(100, 283),
				new Vector2(100, 496),
				new Vector2(1180, 283),
				new Vector2(1180, 496)
			};
			
			// odraz od tyci
			foreach( Vector2 post in posts ) {
				// jen pokud puk k tyci jede
				if( (position-post).Length() < 20 &&
					Vector2.Dot( position-post, speed ) < 0 ) {
					// Reflects only while the puck still closes on the post, so it is not bounced
					// again inside the 20 radius next update; speed is mirrored about the
					// post-to-puck normal.
					Vector2 norm = Vector2.Normalize(
						(position-post) );
					speed = speed - 2 *
					norm *
					Vector2.Dot( norm, speed);
					if( holder == null )
						sounds.PlayCue("post");
				}
			}
			
			// kolize s levou stenou
			if( position.X < fieldRect.Left )
			{
				// pokud mam puk, pohnu hracem
				if( holder != null ) {
					// Overlap moves the holder and pins the puck to the wall: at X 95 the holder
					// shifts 5 right.
					holder.Position = holder.Position +
						new Vector2( fieldRect.Left - position.X, 0 );
					position.X = fieldRect.Left;
				}
				// strela
				else if( position.Y < max && position.Y > min )
				{
					// Between the posts on the left line the puck stops and reports 2; the top and
					// bottom checks are skipped.
					speed = Vector2.Zero;
					return 2;
				}
				// jinak odraz
				else {
					// Mirror across the wall: X 95 becomes 105.
					position.X = 2 * fieldRect.Left - position.X;
					speed.X = -speed.X;
				
					sounds.GetCue("border").SetVariable(
						"Volume", speed.Length() * 3 );
					sounds.GetCue("border").Play();
				}
			}
			// kolize s pravou stenou
			else if( position.X > fieldRect.Right )
			{
				// pokud mam puk, pohnu hracem
				if( holder != null ) {
					holder.Position = holder.Position +
						new Vector2( fieldRect.Right - position.X, 0 );
					position.X = fieldRect.Right;
				}
				// strela
				else if( position.Y < max && position.Y > min )
				{
					speed = Vector2.Zero;
					// The right line reports 1.
					return 1;
				}
				// jinak odraz
				else {
					position.X = 2 * fieldRect.Right - position.X;
					speed.X = -speed.X;
				
					sounds.GetCue("border").SetVariable(
						"Volume", speed.Length() * 3 );
					sounds.GetCue("border").Play();
				}
			}
			
			// horni / dolni koliza
			if( position.Y < fieldRect.Top )
			{
				// pokud mam puk, pohnu hracem
				if( holder != null ) {
					holder.Position = holder.Position +
						new Vector2( 0, fieldRect.Top - position.Y );
					position.Y = fieldRect.Top;
				}
				else {
					position.Y = 2 * fieldRect.Top - position.Y;
					speed.Y = -speed.Y;
				
					sounds.GetCue("border").SetVariable(
						"Volume", speed.Length() * 3 );
					sounds.GetCue("border").Play();
				}
			}
			else if( position.Y > fieldRect.Bottom )
			{
				// pokud mam puk, pohnu hracem
				if( holder != null ) {
					holder.Position = holder.Position +
						new Vector2( 0, fieldRect.Bottom - position.Y );
					position.Y = fieldRect.Bottom;
				}
				else {
					position.Y = 2 * fieldRect.Bottom - position.Y;
					speed.Y = -speed.Y;
				
					sounds.GetCue("border").SetVariable(
						"Volume", speed.Length() * 3 );
					sounds.GetCue("border").Play();
				}
			}
			
			// A held puck never scores; crossing a goal line only shifts its holder.
			return 0;
		}
		
		// vykresleni
		public void Draw( SpriteBatch sprites )
		{
			Rectangle r = new Rectangle((int)position.X,
				(int)position.Y,
			   	texture.Width,
			   	texture.Height);
			
			sprites.Draw( texture, r, null, Color.White,
				0,
				new Vector2(texture.Width * 0.5f, texture.Height * 0.5f),
				SpriteEffects.None, 0 );
		}
	}
}
