using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace TextureEdit.Tests
{
	/// <summary>
	/// Starts the real TextureEdit.exe under mono with the arguments that the calling CAD program
	/// would give, and presses its controls with xdotool at the centres that the designer gave
	/// them, scaled to the window that Mono laid out. Needs DISPLAY, as xvfb-run gives.
	/// </summary>
	internal sealed class Dialog : IDisposable
	{
		public static readonly Point Rotate90Button = new Point( 20, 278 );
		public static readonly Point YFlipButton = new Point( 44, 278 );
		public static readonly Point XFlipButton = new Point( 68, 278 );
		public static readonly Point helpButton = new Point( 226, 278 );
		public static readonly Point RevertButton = new Point( 252, 278 );
		public static readonly Point OkButton = new Point( 137, 564 );
		public static readonly Point CancelButton = new Point( 243, 580 );
		// A click near the right end of a slider's track moves it up by one LargeChange.
		public static readonly Point BrightnessSlideUp = new Point( 232, 370 );
		public static readonly Point SaturationSlideUp = new Point( 232, 418 );
		public static readonly Point HueSlideUp = new Point( 232, 466 );

		private readonly Process process;
		private string window;
		private int width, height;

		public Dialog ( string helpViewer, params string [ ] args )
		{
			string exe = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "TextureEdit.exe" );
			string line = "\"" + exe + "\"";
			foreach ( string arg in args )
				line += " \"" + arg + "\"";
			ProcessStartInfo info = new ProcessStartInfo( "mono", line );
			info.UseShellExecute = false;
			if ( helpViewer != null )
				info.EnvironmentVariables[ "MONO_HELP_VIEWER" ] = helpViewer;
			process = Process.Start( info );
		}

		/// <summary>
		/// Runs xdotool with the given arguments, for at most 20 seconds, and returns what it printed.
		/// </summary>
		public static string Xdotool ( string arguments )
		{
			ProcessStartInfo info = new ProcessStartInfo( "timeout", "20 xdotool " + arguments );
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using ( Process xdotool = Process.Start( info ) )
			{
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				if ( xdotool.ExitCode != 0 )
					throw new InvalidOperationException( "xdotool " + arguments + " failed" );
				return output.Trim();
			}
		}

		/// <summary>
		/// Waits for the dialog's window, reads its size, and returns its title.
		/// </summary>
		public string Find ()
		{
			if ( window == null )
			{
				window = Xdotool( "search --sync --onlyvisible --name \"Texture Edit\"" ).Split( '\n' )[ 0 ];
				Match size = Regex.Match( Xdotool( "getwindowgeometry " + window ), @"Geometry: (\d+)x(\d+)" );
				width = int.Parse( size.Groups[ 1 ].Value );
				height = int.Parse( size.Groups[ 2 ].Value );
			}
			return Xdotool( "getwindowname " + window );
		}

		/// <summary>
		/// Presses the control whose centre the designer put at p, in its 270x592 client area.
		/// </summary>
		public void Click ( Point p )
		{
			if ( window == null )
				Find();
			Xdotool( "mousemove --window " + window + " " + p.X * width / 270 + " " + p.Y * height / 592 + " click 1" );
			System.Threading.Thread.Sleep( 300 );
		}

		/// <summary>
		/// Waits up to 20 seconds for the program to end on its own.
		/// </summary>
		public bool Exited ()
		{
			return process.WaitForExit( 20000 );
		}

		public void Dispose ()
		{
			if ( !process.HasExited )
				process.Kill();
			process.Dispose();
		}
	}
}
