using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace madstick
{
	public class Font
	{
		Texture2D texture;
		
		// sada znaku
		string glyphs =
			"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz:!";
	
		// vzdalenosti znaku
		int[] glyphOffset = new int[] {
			0, 94, 170, 264, 358, 458, 552, 646, 740, 834, 928,
			153600, 153694, 153788, 153882, 153976, 154070, 154164, 154258, 154319, 154413, 154506,
			307200, 307294, 307388, 307482, 307576, 307670, 307764, 307858, 307952, 308046, 
			460800, 460895, 460989, 461081, 461175, 461269, 461363, 461457, 461551, 461645, 461724,
			614400, 614494, 614555, 614619,	614713, 614774,	614889, 614983, 615077, 615171, 615265,
			768000, 768094, 768165, 768259, 768350, 768465, 768561, 768655, 768749, 768810
		};
		
		// sirky znaku
		int[] glyphWidth = new int[] {
			94, 76, 94, 94,100,94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94,
			94, 94, 61, 94, 93, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94,
			91, 95, 94, 92, 94, 94, 94, 94, 94, 94, 79, 94, 94, 61, 64,
			94, 61,115, 94, 94, 94, 94, 88, 94, 71, 94, 91,115, 96, 94, 94,
			61, 61
		};
		// vyska textury
		int glyphHeight = 138;
		
		public Font( ContentManager content ) {
			// nactu texturu
			texture = content.Load<Texture2D>("content/font");
		}
		
		// vykresleni zleva
		// parametry:
		// pozice, text k vykresleni, merkitko, kontejner
		public void DrawLeft( Vector2 position, string text, float scale, SpriteBatch batch ) {
			Vector2 size = new Vector2(0, glyphHeight * scale);
			
			DrawText( position - size * 0.5f, text, scale, batch );
		}
		// s nastavenim barvy
		// parametry:
		// pozice, text k vykresleni, merkitko, barva, kontejner
		public void DrawLeft( Vector2 position, string text, float scale, Color color, SpriteBatch batch ) {
			Vector2 size = new Vector2(0, glyphHeight * scale);
			
			DrawText( position - size * 0.5f, text, scale, color, batch );
		}
		
		// vykresleni stredem
		// parametry:
		// pozice, text k vykresleni, merkitko, kontejner
		public void DrawCentered( Vector2 position, string text, float scale, SpriteBatch batch ) {
			Vector2 size = MeasureText(text, scale);
			
			DrawText( position - size * 0.5f, text, scale, batch );
		}
		// s nastavenim barvy
		// parametry:
		// pozice, text k vykresleni, merkitko, barva, kontejner
		public void DrawCentered( Vector2 position, string text, float scale, Color color, SpriteBatch batch ) {
			Vector2 size = MeasureText(text, scale);
			
			DrawText( position - size * 0.5f, text, scale, color, batch );
		}
		
		// vykresleni podle vstupnich parametru
		// parametry:
		// pozice, text k vykresleni, kontejner
		public void DrawText( Vector2 position, string text, SpriteBatch batch ) {
			DrawText( position, text, 0.25f, batch );
		}
		// bila barva
		// parametry:
		// pozice, text k vykresleni, merkitko, kontejner
		public void DrawText( Vector2 position, string text, float scale, SpriteBatch batch ) {
			DrawText( position, text, scale, Color.White, batch );
		}
		// nastaveni barvy
		// parametry:
		// pozice, text k vykresleni, merkitko, barva, kontejner
		public void DrawText( Vector2 position, string text, float scale, Color color, SpriteBatch batch ) {
			// pozice znaku
			int index = 0;
			
			// vykresleni znaku
			foreach( char c in text.ToCharArray() ) {
				// nevypisuji mezery
				if( c != ' ' ) {
					// najde se znaku v sade
					index = glyphs.IndexOf(c);
					
					if( index == -1 )
						throw new Exception("Character " + c + " is unavailable.");
					
					int offset = glyphOffset[index] + 20;
					int width = glyphWidth[index] - 20;
					
					Rectangle glyph = new Rectangle( offset % 1024, offset / 1024, width, glyphHeight );
					
					batch.Draw(texture, position, glyph, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0 );
					
					position.X += (width - 20) * scale;
				}
				// za mezeru je odskok
				else {
					position.X += 40 * scale;
				}
			}
		}
		
		// vraci sirku textu
		// parametry:
		// text, merkitko
		public Vector2 MeasureText( string text, float scale) {
			int index = 0;
			Vector2 size = new Vector2(0, glyphHeight * scale);
			
			foreach( char c in text.ToCharArray() ) {
				// nevypisuji mezery
				if( c != ' ' ) {
					// najde se znaku v sade
					index = glyphs.IndexOf(c);
					
					if( index == -1 )
						throw new Exception("Character " + c + " is unavailable.");
					
					int width = glyphWidth[index];
					
					size.X += (width - 40) * scale;
				}
				else {
					size.X += 40 * scale;
				}
			}
			
			return size;
		}
	}
}
