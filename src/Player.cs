using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace madstick
{	
	class Player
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
		
		// rychlost
		Vector2 speed;
		public Vector2 Speed {
			get { return speed; }
			set { speed = value; }
		}
		
		// smer
		Vector2 direction;
		public Vector2 Direction {
			get { return direction; }
			set { direction = value; }
		}
		
		// polomer
		float radius = 30;
		public float Radius {
			get { return radius; }
		}
		
		
		// priznak, zda je hrac na leve strane
		bool left;
		// priznak, zda ma hrac puk
		Puck puck;
		
		// konstruktor
		// nactu texturu, nastavim pozici, speed, nastavim tym hrace a smer
		public Player( ContentManager content, SoundBank sounds, bool left )
		{
			if(left)
				texture = content.Load<Texture2D>("content/player1");
			else
				texture = content.Load<Texture2D>("content/player2");
			this.sounds = sounds;
			this.left = left;
			position = Vector2.Zero;
			speed = Vector2.Zero;
			direction = Vector2.UnitX;
			puck = null;
		}
		
		
		// move inpput
		public void Input( Vector2 stick, bool shoot )
		{
			// vypocet rychlosti
			speed *= 0.97f;
			speed += stick * 0.1f;
			if( speed.Length() > 10 )
				speed = Vector2.Normalize(speed) * 10;
			
			// zmena smeru
			if( stick.Length() > 0 )
				direction = Vector2.Normalize(stick);
			
			// pokud strilim
			if( shoot && puck != null && puck.Holder == this ) {
				puck.Holder = null;
				puck.Speed = direction * 30;
				
				sounds.PlayCue("shot");
			}
			
			// vypocet pozice
			position += speed;
		}
		
		// kontrola kolize s jineho hrace
		// pokud je kolize, vrati true
		public bool Collide( Player other )
		{
			// vypocet stredu
			Vector2 center = position - other.position;
			if( center.Length() < radius * 2 )
			{
				// normalizace
				center = Vector2.Normalize(center);
				
				// z ruznych stran jede rychlost
				speed = center * (speed.Length() + other.speed.Length());
				other.speed = -center * (speed.Length() + other.speed.Length());
				
				// prehraje se zvuk
				sounds.PlayCue("hit");
				
				return true;
			}
			return false;
		}
		// kontrola kolize s brankarem
		// pokud je kolize, vrati true
		public bool Collide( Goalie goalie )
		{
			Vector2 center = position - goalie.Position;
			if( center.Length() < radius + goalie.Radius ) {
				// odlisnost vzdalenosti
				float f = radius + goalie.Radius - center.Length();
				
				// normalizace
				center = Vector2.Normalize(center);
				
				// posun pozice hrace
				position += center * f;
				// odraz
				speed = center * speed.Length();
				
				return true;
			}
			return false;
		}
		// kontrola kolize s mantinelem
		// pokud je kolize, vrati true
		public bool Collide()
		{
			bool collided = false;
			
			// rozmery hriste
			Rectangle fieldRect =
				new Rectangle(100,100,1080,580);
			
			// levy mantinel
			if( position.X < fieldRect.Left ) {
				position.X = 2 * fieldRect.Left - position.X;
				speed.X = -speed.X;
				collided = true;
			}
			// pravy mantinel
			else if( position.X > fieldRect.Right ) {
				position.X = 2 * fieldRect.Right - position.X;
				speed.X = -speed.X;
				collided = true;
			}
			
			// horni mantinel
			if( position.Y < fieldRect.Top ) {
				position.Y = 2 * fieldRect.Top - position.Y;
				speed.Y = -speed.Y;
				collided = true;
			}
			// dolni mantinel
			else if( position.Y > fieldRect.Bottom ) {
				position.Y = 2 * fieldRect.Bottom - position.Y;
				speed.Y = -speed.Y;
				collided = true;
			}
			
			if( collided )
				sounds.PlayCue("board");
			
			return collided;
		}
		
		//kontrola hokejky s pukem
		public void Puck( Puck puck )
		{
			// velikost hokejky
			Vector2 stickcenter = new Vector2(75, -30);
			
			// uhel rotace hokejky
			float angle = (float)Math.Atan2(direction.Y, direction.X);
			// matice rotace hokejky
			Matrix rot = Matrix.CreateRotationZ( angle );
			// aplikovani rotace na velikost
			stickcenter = Vector2.Transform(stickcenter, rot);
			// pozice hokejky podle velikosti
			// (relativne k hracove pozici)
			stickcenter += position;
			
			// kontrola odchytnuti
			if((puck.Position - stickcenter).Length() < 32) {
				// drzeni puku
				if( this.puck == null ) {
					puck.Holder = this;
					this.puck = puck;
				}
			}
			// pousteni puku
			else if( this.puck != null ) {
				this.puck = null;
			}
			// aktualizace pozice puku
			if( puck.Holder == this ) {
				puck.Position = stickcenter;
			}
		}
		
		// aktualizace hrace podle pocitace podle obtiznosti
		public void Computer( Puck puck, Goalie goalie, Game1.Difficulty difficulty )
		{
			// priznak na strelu
			bool shoot = false;
			// vdalenost
			Vector2 v;
			
			// nastaveni dosahu strely
			int top = 200;
			int bottom = 580;
			// nastaveni rychlosti
			float speed = 5;
			
			if( difficulty == Game1.Difficulty.NOVICE ) {
				top = 0;
				bottom = 720;
				speed = 3;
			}
			else if( difficulty == Game1.Difficulty.NORMAL ) {
				top = 100;
				bottom = 680;
				speed = 4;
			}
							
			// ziskani vzdalenosti od puku
			if( puck.Holder != this ) {
				v = puck.Position - position;
			}
			else {
				// jit ke brance a zastrelit
				v = goalie.Position - position;
				
				// pokud je vzdalenost mensi nez 640
				if( (goalie.Position - position).Length() < 640 ) {
					Random r = new Random();
					// 5% na zastreleni brance
					shoot = r.Next(100) < 5;
					
					if( shoot ) {
						// cil strely
						v = new Vector2( goalie.Position.X,
							r.Next( top, bottom ) );
						// odectu aktualni pozici hrace
						v -= position;
					}
				}
			}
			
			if( v.Length() > speed ) {
				v = Vector2.Normalize( v ) * speed;
			}
			
			// zmena pohybu
			Input( v, shoot );
		}
		
		// vykresleni
		public void Draw( SpriteBatch sprites )
		{
			
			Rectangle r = new Rectangle(
				(int)position.X, (int)position.Y,
				texture.Width, texture.Height
			);

			float rotation = (float)Math.Atan2(direction.Y, direction.X);
			
			sprites.Draw( texture, r, null, Color.White,
				rotation,
				new Vector2(texture.Width * 0.5f, texture.Height * 0.5f),
				SpriteEffects.None, 0 );
		}
	}
}
