using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace TextureEdit.Tests
{
	/// <summary>
	/// Each test starts the real program on a 40x20 texture in four colours, one per quadrant,
	/// saved as an 8-bit palette GIF (libgdiplus turns and flips only those reliably), presses the
	/// dialog's controls and reads what it saved. The tests share one display, so they run in turn.
	/// </summary>
	public class TextureEditTests : IDisposable
	{
		private static readonly Color [ ] quadrants = { Color.FromArgb( 160, 80, 80 ), Color.FromArgb( 80, 160, 80 ),
			Color.FromArgb( 128, 128, 128 ), Color.FromArgb( 80, 80, 160 ) };
		private readonly string folder = Path.Combine( Path.GetTempPath(), "TextureEditTests", Guid.NewGuid().ToString() );
		private readonly string texturePath;
		private readonly Bitmap texture;

		public TextureEditTests ()
		{
			Directory.CreateDirectory( folder );
			texturePath = Path.Combine( folder, "texture.gif" );
			using ( Bitmap made = new Bitmap( 40, 20 ) )
			{
				for ( int x = 0; x < 40; x++ )
					for ( int y = 0; y < 20; y++ )
						made.SetPixel( x, y, quadrants[ ( y < 10 ? 0 : 2 ) + ( x < 20 ? 0 : 1 ) ] );
				made.Save( texturePath, ImageFormat.Gif );
			}
			// The GIF's palette may shift a colour slightly, so the texture is read back.
			texture = new Bitmap( texturePath );
		}

		public void Dispose ()
		{
			texture.Dispose();
			Directory.Delete( folder, true );
		}

		/// <summary>
		/// Starts the program on the texture with saveAs, presses the controls in turn (the last
		/// one closes it), and returns the saved image, or null when nothing was written.
		/// </summary>
		private Bitmap Edit ( string saveAs, params Point [ ] controls )
		{
			using ( Dialog dialog = new Dialog( null, texturePath, saveAs ) )
			{
				foreach ( Point control in controls )
					dialog.Click( control );
				Assert.True( dialog.Exited() );
			}
			return File.Exists( saveAs ) ? new Bitmap( saveAs ) : null;
		}

		private string SavePath ( string name )
		{
			return Path.Combine( folder, name );
		}

		/// <summary>
		/// Asserts that the saved colour is within 2 of the expected one in each channel.
		/// </summary>
		private static void AssertClose ( Color expected, Color saved )
		{
			Assert.True( Math.Abs( saved.R - expected.R ) <= 2 && Math.Abs( saved.G - expected.G ) <= 2 && Math.Abs( saved.B - expected.B ) <= 2,
				"saved " + saved + ", expected " + expected );
		}

		private static void AssertPixels ( Bitmap saved, Func<int, int, Color> expected )
		{
			for ( int x = 0; x < saved.Width; x++ )
				for ( int y = 0; y < saved.Height; y++ )
					AssertClose( expected( x, y ), saved.GetPixel( x, y ) );
		}

		private static Color Clamped ( float r, float g, float b )
		{
			return Color.FromArgb( ( int )Math.Round( Math.Min( 255, r ) ), ( int )Math.Round( Math.Min( 255, g ) ), ( int )Math.Round( Math.Min( 255, b ) ) );
		}

		/// <summary>
		/// The texture's pixel after one step up of the brightness slider: 0.25 of full scale added.
		/// </summary>
		private Color Brightened ( int x, int y )
		{
			Color c = texture.GetPixel( x, y );
			return Clamped( c.R + 63.75f, c.G + 63.75f, c.B + 63.75f );
		}

		private static float Luminance ( Color c )
		{
			return 0.3086f * c.R + 0.6094f * c.G + 0.0820f * c.B;
		}

		[Fact]
		public void OpenShowsTheTextureAndOkWithoutAChangeWritesNothing ()
		{
			string saveAs = SavePath( "open.png" );
			using ( Dialog dialog = new Dialog( null, texturePath, saveAs ) )
			{
				Assert.Equal( "Texture Edit Version 1.1", dialog.Find() );
				dialog.Click( Dialog.OkButton );
				Assert.True( dialog.Exited() );
			}
			Assert.False( File.Exists( saveAs ) );
		}

		[Fact]
		public void OpenWithAMissingTextureOrNoArgumentShowsAMessageAndExits ()
		{
			string missing = SavePath( "missing.gif" );
			string saveAs = SavePath( "missing.png" );
			using ( Dialog dialog = new Dialog( null, missing, saveAs ) )
			{
				// "Texture does not exist!" is captioned with the texture's path.
				Dialog.Xdotool( "search --sync --onlyvisible --name \"" + missing + "\"" );
				Dialog.Xdotool( "key Return" );
				Assert.True( dialog.Exited() );
			}
			Assert.False( File.Exists( saveAs ) );

			using ( Dialog dialog = new Dialog( null ) )
			{
				Dialog.Xdotool( "search --sync --onlyvisible --name \"^OK$\"" );
				Dialog.Xdotool( "key Return" );
				Assert.True( dialog.Exited() );
			}
		}

		[Fact]
		public void XFlipMirrorsTheSavedImageLeftToRight ()
		{
			using ( Bitmap saved = Edit( SavePath( "x.png" ), Dialog.XFlipButton, Dialog.OkButton ) )
			{
				Assert.Equal( texture.Size, saved.Size );
				AssertPixels( saved, ( x, y ) => texture.GetPixel( 39 - x, y ) );
			}
		}

		[Fact]
		public void YFlipMirrorsTheSavedImageTopToBottom ()
		{
			using ( Bitmap saved = Edit( SavePath( "y.png" ), Dialog.YFlipButton, Dialog.OkButton ) )
			{
				Assert.Equal( texture.Size, saved.Size );
				AssertPixels( saved, ( x, y ) => texture.GetPixel( x, 19 - y ) );
			}
		}

		[Fact]
		public void Rotate90TurnsTheSavedImageClockwise ()
		{
			using ( Bitmap saved = Edit( SavePath( "r.png" ), Dialog.Rotate90Button, Dialog.OkButton ) )
			{
				Assert.Equal( new Size( 20, 40 ), saved.Size );
				AssertPixels( saved, ( x, y ) => texture.GetPixel( y, 19 - x ) );
			}
		}

		/// <summary>
		/// One LargeChange (5) on a slider: brightness adds 0.25 of full scale, saturation goes to
		/// 1.25 about the luminance-weighted gray, and hue turns 20 degrees about the gray axis,
		/// which keeps gray and luminance.
		/// </summary>
		[Fact]
		public void ColourSlidersChangeTheSavedPixelsAsTheColourMatrixSays ()
		{
			using ( Bitmap saved = Edit( SavePath( "brightness.png" ), Dialog.BrightnessSlideUp, Dialog.OkButton ) )
				AssertPixels( saved, Brightened );

			using ( Bitmap saved = Edit( SavePath( "saturation.png" ), Dialog.SaturationSlideUp, Dialog.OkButton ) )
				AssertPixels( saved, ( x, y ) =>
				{
					Color c = texture.GetPixel( x, y );
					float gray = Luminance( c ) * -0.25f;
					return Clamped( gray + 1.25f * c.R, gray + 1.25f * c.G, gray + 1.25f * c.B );
				} );

			using ( Bitmap saved = Edit( SavePath( "hue.png" ), Dialog.HueSlideUp, Dialog.OkButton ) )
			{
				AssertClose( texture.GetPixel( 0, 19 ), saved.GetPixel( 0, 19 ) );
				foreach ( Point p in new[ ] { new Point( 0, 0 ), new Point( 39, 0 ), new Point( 39, 19 ) } )
				{
					Color before = texture.GetPixel( p.X, p.Y ), after = saved.GetPixel( p.X, p.Y );
					Assert.InRange( Luminance( after ) - Luminance( before ), -3, 3 );
					Assert.True( Math.Abs( after.R - before.R ) + Math.Abs( after.G - before.G ) + Math.Abs( after.B - before.B ) > 30,
						"hue left " + before + " as " + after );
				}
			}
		}

		[Fact]
		public void SaveTakesTheFormatFromTheExtensionAndCreatesAMissingFolder ()
		{
			string [ ] extensions = { ".jpg", ".png", ".gif", ".tex" };
			ImageFormat [ ] formats = { ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Bmp };
			for ( int i = 0; i < extensions.Length; i++ )
			{
				string saveAs = Path.Combine( folder, "new" + i, "saved" + extensions[ i ] );
				using ( Bitmap saved = Edit( saveAs, Dialog.XFlipButton, Dialog.OkButton ) )
					Assert.Equal( formats[ i ].Guid, saved.RawFormat.Guid );
			}
		}

		[Fact]
		public void CancelAfterAChangeWritesNothing ()
		{
			Assert.Null( Edit( SavePath( "cancel.png" ), Dialog.XFlipButton, Dialog.CancelButton ) );
		}

		[Fact]
		public void RevertRestoresTheOriginalTextureAndSavesNothingUntilTheNextChange ()
		{
			using ( Bitmap saved = Edit( SavePath( "revert.png" ), Dialog.XFlipButton, Dialog.RevertButton, Dialog.BrightnessSlideUp, Dialog.OkButton ) )
				AssertPixels( saved, Brightened );
			Assert.Null( Edit( SavePath( "reverted.png" ), Dialog.XFlipButton, Dialog.RevertButton, Dialog.OkButton ) );
		}

		/// <summary>
		/// Under Mono, Help.ShowHelp starts the program named by MONO_HELP_VIEWER with
		/// "file::/topic", the file's backslashes turned into slashes. The help folder's last
		/// character, here a trailing slash, is trimmed. Without a help folder "?" opens nothing.
		/// </summary>
		[Fact]
		public void HelpButtonOpensTheHelpFileOfTheHelpFolderAtTheDialogsTopic ()
		{
			string helpFolder = Path.Combine( folder, "help" );
			string viewer = Path.Combine( folder, "viewer" ), record = Path.Combine( folder, "record" );
			File.WriteAllText( viewer, "#!/bin/sh\necho \"$1\" > \"$0.txt\" && mv \"$0.txt\" \"" + record + "\"\n" );
			System.Diagnostics.Process.Start( "chmod", "+x " + viewer ).WaitForExit();
			using ( Dialog dialog = new Dialog( viewer, texturePath, SavePath( "help.png" ), helpFolder + "/" ) )
			{
				dialog.Click( Dialog.helpButton );
				for ( int i = 0; i < 50 && !File.Exists( record ); i++ )
					System.Threading.Thread.Sleep( 200 );
				string [ ] recorded = File.ReadAllText( record ).Trim().Split( new[ ] { "::/" }, StringSplitOptions.None );
				Assert.Equal( helpFolder, Path.GetDirectoryName( recorded[ 0 ] ) );
				Assert.EndsWith( ".chm", recorded[ 0 ] );
				Assert.Equal( "html\\TextureEditDialog.htm", recorded[ 1 ] );
				// Still running: its window still answers.
				Assert.Equal( "Texture Edit Version 1.1", dialog.Find() );
			}
			File.Delete( record );
			using ( Dialog dialog = new Dialog( viewer, texturePath, SavePath( "help.png" ) ) )
			{
				dialog.Click( Dialog.helpButton );
				System.Threading.Thread.Sleep( 2000 );
				Assert.False( File.Exists( record ) );
				Assert.Equal( "Texture Edit Version 1.1", dialog.Find() );
			}
		}
	}
}
