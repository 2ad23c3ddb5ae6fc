using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace madstick
{	
	class Goalie
	{
		// textura
		Texture2D texture;
		// zvuky
		SoundBank sounds;
		
		// pozice
		Vector2 position;
		public Vector2 Position {
			get { return position; }
			set { position = value; }
		}
		
		// polomer
		float radius = 50;
		public float Radius {
			get { return radius; }
		}
		
		// priznak, zda je brankar na leve tyci
		bool left;
		
		// konstruktor	
		// nactu texturu, nastavim pozici, nastavim brankar-ovi tym a smer
		public Goalie( ContentManager content, SoundBank sounds, bool left )
		{
			if(left)
				texture = content.Load<Texture2D>("content/goalie1");
			else
				texture = content.Load<Texture2D>("content/goalie2");
			this.sounds = sounds;
			this.left = left;
			position = Vector2.Zero;
			position.Y = 360;
		}
		
		// move input
		public void Input( float y )
		{
			// Input clamps after adding, so a large step lands exactly on the limit.
			const float creaseTop = 323;
			const float creaseBottom = 456;
			
			position.Y += y;
			
			// pozice zustava v mezich plochy
			if( position.Y < creaseTop )
				position.Y = creaseTop;
			else if( position.Y > creaseBottom )
				position.Y = creaseBottom;
		}
		
		// kontrola kolize s pukem
		// zmena rychlosti polohy puku
		public void Puck( Puck puck )
		{
			Vector2 center = puck.Position - position;
			// Pushed out along the line from the center by radius minus half the distance: at 40
			// with radius 50 it moves 30, ending 70 away.
			if( center.Length() < radius ) {
				// odlisnost vzdalenosti
				float f = radius - center.Length() * 0.5f;
				// prislusna normalizace
				center = Vector2.Normalize( center );
				
				// posun puku
				puck.Position += center * f;
				// pokud nema holder
				if( puck.Holder == null ) {
					puck.Speed = center * puck.Speed.Length();
					
					// prehrani zvuku
					sounds.PlayCue("pads");
				}
				// jinak je to strela
				else {
					// hrac je na druhe strane nez brankar
					if( Math.Sign( position.X - 640 ) == Math.Sign( center.X ) ) {
						// Signs match when the puck sits on the goal side of the goalie; X is
						// flipped and the puck set to the goalie's X so the shot heads back into
						// play.
						center.X = -center.X;
						puck.Position = new Vector2( position.X, puck.Position.Y );
					}
					
					// ulozeni aktualni rychlosti puku
					puck.Speed = center * 30;
					
					// prehrani zvuku
					sounds.PlayCue("shot");
				}
				
				// pusteni puku
				puck.Holder = null;
			}
		}
		// aktualizace podle pocitace
		public void Computer( Puck puck, Game1.Difficulty difficulty )
		{
			// pohyb podle puku
			float step = puck.Position.Y - position.Y;
			
			float speed = 10;
			// pokud je nizka obtiznost
			if( difficulty == Game1.Difficulty.NOVICE )
				speed = 2;
			// normalni obtiznost
			else if( difficulty == Game1.Difficulty.NORMAL )
				speed = 5;
			
			// zajisteni maximalni rychlosti
			if( Math.Abs(step) > speed ) {
				// Clamp keeps the sign: a step of -12 at NORMAL becomes -5.
				step = step / Math.Abs(step) * speed;
			}
			
			// Through Input, so the computer obeys the same crease limits.
			Input( step );
		}
		
		// vykresleni
		public void Draw( SpriteBatch sprites )
		{
			
			Rectangle r = new Rectangle(
				(int)position.X, (int)position.Y,
				texture.Width, texture.Height
			);
			
			// urceni rotace podle smeru
			float rotation = left ? 0 : (float)Math.PI;

			sprites.Draw( texture, r, null, Color.White,
				rotation,
				new Vector2(texture.Width * 0.5f, texture.Height * 0.5f),
				SpriteEffects.None, 0 );
		}
	}
}
