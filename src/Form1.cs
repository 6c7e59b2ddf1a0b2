/*
 * Edits one texture given on the command line and writes the edited copy when the window closes.
 * Flips and the 90-degree turn change the loaded bitmap's pixels at once. The five sliders only
 * rebuild one colour matrix plus a gamma value in an ImageAttributes object, which the paint
 * handler applies on each redraw. On close, if a save path was given, the texture loaded and
 * something changed, the bitmap is drawn once more through those attributes into a 24-bit bitmap
 * and saved in a format picked from the save path's extension. The m_Modified flag, set by every
 * edit and cleared by revert and cancel, decides whether that save happens.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace TextureEdit
{
	/// <summary>
	/// The texture edit dialog: flips, turns and colour-adjusts one texture and saves the result.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		// Luminance weights used to determine grayscale.
		private const float lumR = 0.3086f;
		private const float lumG = 0.6094f;
		private const float lumB = 0.0820f;
		/// <summary>
		/// Set by every flip, turn and slider change (NotifyView sets it too, so SetNeutral sets
		/// it); CloseFunctionality saves only while it is true.
		/// </summary>
		private bool m_Modified;
		/// <summary>
		/// Holds the current colour matrix and gamma; NotifyView replaces it, and both the
		/// on-screen paint and the saved copy draw through it.
		/// </summary>
		private System.Drawing.Imaging.ImageAttributes m_Attributes;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TrackBar ContrastSlide;
		private System.Windows.Forms.TrackBar BrightnessSlide;
		private System.Windows.Forms.TrackBar SaturationSlide;
		private System.Windows.Forms.TrackBar HueSlide;

		/// <summary>
		/// The working bitmap; flips and turns change it in place, while colour edits never touch
		/// its pixels.
		/// </summary>
		private System.Drawing.Bitmap texturePreview;
		private System.Windows.Forms.TrackBar GammaSlide;
		/// <summary>
		/// The hidden picture box's bounds, used as the target rectangle the texture is stretched
		/// into when painting.
		/// </summary>
		private System.Drawing.Rectangle rectanglePlaceHolder;
		private string originalTexturePath;
		/// <summary>
		/// Empty when no second argument was given, and then nothing is ever saved.
		/// </summary>
		private string saveAsPath;
		/// <summary>
		/// Stays null when neither help lookup in Form1_Load succeeds; the help button then does
		/// nothing.
		/// </summary>
		private string helpFile;
		/// <summary>
		/// Guards InitHue so preHue and postHue are built only once, since each build multiplies
		/// onto the current matrices.
		/// </summary>
		private bool initialized;
		private Button XFlipButton;
		private Button Rotate90Button;
		private Button YFlipButton;
		private Button RevertButton;
		/// <summary>
		/// Starts as the identity; InitHue replaces it with the turns and shear that line the
		/// luminance-weighted gray axis up with the blue axis.
		/// </summary>
		private float [ ][ ] preHue = { new float[ ] { 1, 0, 0, 0, 0 },
										   new float[ ] { 0, 1, 0, 0, 0 },
										   new float[ ] { 0, 0, 1, 0, 0 },
										   new float[ ] { 0, 0, 0, 1, 0 },
										   new float[ ] { 0, 0, 0, 0, 1 } };
		/// <summary>
		/// Starts as the identity; InitHue replaces it with the inverse steps that carry the blue
		/// axis back to the gray axis.
		/// </summary>
		private float [ ][ ] postHue = { new float[ ] { 1, 0, 0, 0, 0 },
										   new float[ ] { 0, 1, 0, 0, 0 },
										   new float[ ] { 0, 0, 1, 0, 0 },
										   new float[ ] { 0, 0, 0, 1, 0 },
										   new float[ ] { 0, 0, 0, 0, 1 } };
		private Splitter splitter1;
		/// <summary>
		/// Becomes true only after the texture has loaded and help is set up; until then closing
		/// saves nothing.
		/// </summary>
		private bool textureExists;
		private HelpProvider helpProvider1;
		private StatusBar statusBar1;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private System.ComponentModel.Container components;

		public Form1 ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			if ( disposing  &&  components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.XFlipButton = new System.Windows.Forms.Button();
			this.Rotate90Button = new System.Windows.Forms.Button();
			this.YFlipButton = new System.Windows.Forms.Button();
			this.ContrastSlide = new System.Windows.Forms.TrackBar();
			this.BrightnessSlide = new System.Windows.Forms.TrackBar();
			this.SaturationSlide = new System.Windows.Forms.TrackBar();
			this.HueSlide = new System.Windows.Forms.TrackBar();
			this.GammaSlide = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.RevertButton = new System.Windows.Forms.Button();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ContrastSlide)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.BrightnessSlide)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.SaturationSlide)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.HueSlide)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.GammaSlide)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.HighlightText;
			// The box itself is hidden in Form1_Load; only its bounds are used, as the area where
			// Form1_Paint draws.
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(256, 256);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// XFlipButton
			// 
			this.XFlipButton.BackColor = System.Drawing.SystemColors.Control;
			this.XFlipButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.XFlipButton.Image = ( (System.Drawing.Image)( resources.GetObject("XFlipButton.Image") ) );
			this.XFlipButton.Location = new System.Drawing.Point(56, 266);
			this.XFlipButton.Name = "XFlipButton";
			this.XFlipButton.Size = new System.Drawing.Size(24, 24);
			this.XFlipButton.TabIndex = 7;
			this.XFlipButton.UseVisualStyleBackColor = false;
			this.XFlipButton.Click += new System.EventHandler(this.XFlipButton_Click);
			// 
			// Rotate90Button
			// 
			this.Rotate90Button.BackColor = System.Drawing.SystemColors.Control;
			this.Rotate90Button.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.Rotate90Button.Image = ( (System.Drawing.Image)( resources.GetObject("Rotate90Button.Image") ) );
			this.Rotate90Button.Location = new System.Drawing.Point(8, 266);
			this.Rotate90Button.Name = "Rotate90Button";
			this.Rotate90Button.Size = new System.Drawing.Size(24, 24);
			this.Rotate90Button.TabIndex = 8;
			this.Rotate90Button.UseVisualStyleBackColor = false;
			this.Rotate90Button.Click += new System.EventHandler(this.Rotate90Button_Click);
			// 
			// YFlipButton
			// 
			this.YFlipButton.BackColor = System.Drawing.SystemColors.Control;
			this.YFlipButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.YFlipButton.Image = ( (System.Drawing.Image)( resources.GetObject("YFlipButton.Image") ) );
			this.YFlipButton.Location = new System.Drawing.Point(32, 266);
			this.YFlipButton.Name = "YFlipButton";
			this.YFlipButton.Size = new System.Drawing.Size(24, 24);
			this.YFlipButton.TabIndex = 9;
			this.YFlipButton.UseVisualStyleBackColor = false;
			this.YFlipButton.Click += new System.EventHandler(this.YFlipButton_Click);
			// 
			// ContrastSlide
			// 
			this.ContrastSlide.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ContrastSlide.Location = new System.Drawing.Point(80, 312);
			// NotifyView scales by .05, so 4..80 gives a contrast factor of 0.2..4.0; the value 20
			// gives 1.0, no change.
			this.ContrastSlide.Maximum = 80;
			this.ContrastSlide.Minimum = 4;
			this.ContrastSlide.Name = "ContrastSlide";
			this.ContrastSlide.Size = new System.Drawing.Size(160, 42);
			this.ContrastSlide.TabIndex = 10;
			this.ContrastSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.ContrastSlide.Value = 20;
			this.ContrastSlide.Scroll += new System.EventHandler(this.ContrastSlide_Scroll);
			// 
			// BrightnessSlide
			// 
			this.BrightnessSlide.Location = new System.Drawing.Point(80, 360);
			// Scaled by .05 into an offset of -1.0..1.0 added to red, green and blue; 0 adds
			// nothing.
			this.BrightnessSlide.Maximum = 20;
			this.BrightnessSlide.Minimum = -20;
			this.BrightnessSlide.Name = "BrightnessSlide";
			this.BrightnessSlide.Size = new System.Drawing.Size(160, 42);
			this.BrightnessSlide.TabIndex = 11;
			this.BrightnessSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.BrightnessSlide.Scroll += new System.EventHandler(this.BrightnessSlide_Scroll);
			// 
			// SaturationSlide
			// 
			this.SaturationSlide.Location = new System.Drawing.Point(80, 408);
			// Minimum stays 0, so .05 scaling gives 0.0..3.0; 0 is full gray, 20 gives 1.0 and
			// leaves colours as they are.
			this.SaturationSlide.Maximum = 60;
			this.SaturationSlide.Name = "SaturationSlide";
			this.SaturationSlide.Size = new System.Drawing.Size(160, 42);
			this.SaturationSlide.TabIndex = 12;
			this.SaturationSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.SaturationSlide.Value = 20;
			this.SaturationSlide.Scroll += new System.EventHandler(this.SaturationSlide_Scroll);
			// 
			// HueSlide
			// 
			this.HueSlide.Location = new System.Drawing.Point(80, 456);
			// NotifyView multiplies by 4, so -45..45 turns hue by -180..180 degrees.
			this.HueSlide.Maximum = 45;
			this.HueSlide.Minimum = -45;
			this.HueSlide.Name = "HueSlide";
			this.HueSlide.Size = new System.Drawing.Size(160, 42);
			this.HueSlide.TabIndex = 13;
			this.HueSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.HueSlide.Scroll += new System.EventHandler(this.HueSlide_Scroll);
			// 
			// GammaSlide
			// 
			this.GammaSlide.Location = new System.Drawing.Point(80, 504);
			// Scaled by .05 into a gamma of 0.2..4.0; 20 gives 1.0.
			this.GammaSlide.Maximum = 80;
			this.GammaSlide.Minimum = 4;
			this.GammaSlide.Name = "GammaSlide";
			this.GammaSlide.Size = new System.Drawing.Size(160, 42);
			this.GammaSlide.TabIndex = 14;
			this.GammaSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.GammaSlide.Value = 20;
			this.GammaSlide.Scroll += new System.EventHandler(this.GammaSlide_Scroll);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 312);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 24);
			this.label1.TabIndex = 15;
			this.label1.Text = "Contrast";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 360);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 24);
			this.label2.TabIndex = 16;
			this.label2.Text = "Brightness";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 408);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 24);
			this.label3.TabIndex = 17;
			this.label3.Text = "Saturation";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 456);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(32, 24);
			this.label4.TabIndex = 18;
			this.label4.Text = "Hue";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 504);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 24);
			this.label5.TabIndex = 19;
			this.label5.Text = "Gamma";
			// 
			// RevertButton
			// 
			this.RevertButton.BackColor = System.Drawing.SystemColors.Control;
			this.RevertButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.RevertButton.Image = ( (System.Drawing.Image)( resources.GetObject("RevertButton.Image") ) );
			this.RevertButton.Location = new System.Drawing.Point(240, 266);
			this.RevertButton.Name = "RevertButton";
			this.RevertButton.Size = new System.Drawing.Size(24, 24);
			this.RevertButton.TabIndex = 20;
			this.RevertButton.UseVisualStyleBackColor = false;
			this.RevertButton.Click += new System.EventHandler(this.RevertButton_Click);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(0, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 592);
			this.splitter1.TabIndex = 21;
			this.splitter1.TabStop = false;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(3, 590);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(267, 2);
			this.statusBar1.TabIndex = 23;
			this.statusBar1.Text = "statusBar1";
			// 
			// helpButton
			// 
			this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.helpButton.Font = new System.Drawing.Font("Engravers MT", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
			this.helpButton.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.helpButton.Location = new System.Drawing.Point(214, 266);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(24, 24);
			this.helpButton.TabIndex = 24;
			this.helpButton.Text = "?";
			this.helpButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// okButton
			// 
			this.okButton.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
			this.okButton.Image = ( (System.Drawing.Image)( resources.GetObject("okButton.Image") ) );
			this.okButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.okButton.Location = new System.Drawing.Point(80, 548);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(115, 32);
			this.okButton.TabIndex = 25;
			this.okButton.Text = "Ok";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
			this.cancelButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cancelButton.Location = new System.Drawing.Point(214, 569);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(59, 23);
			this.cancelButton.TabIndex = 26;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ClientSize = new System.Drawing.Size(270, 592);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.RevertButton);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.GammaSlide);
			this.Controls.Add(this.HueSlide);
			this.Controls.Add(this.SaturationSlide);
			this.Controls.Add(this.BrightnessSlide);
			this.Controls.Add(this.ContrastSlide);
			this.Controls.Add(this.YFlipButton);
			this.Controls.Add(this.Rotate90Button);
			this.Controls.Add(this.XFlipButton);
			this.Controls.Add(this.pictureBox1);
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject("$this.Icon") ) );
			this.Name = "Form1";
			this.Text = "Texture Edit 1.1";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
			// Every way of closing the window, including the OK and Cancel buttons, passes through
			// this handler and so through the save logic.
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ContrastSlide)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.BrightnessSlide)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.SaturationSlide)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.HueSlide)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.GammaSlide)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{	
			// Blocks until the form closes; by then Form1_Closing has already run any save.
			Application.Run( new Form1() );
		}

		private void Form1_Load ( object sender, EventArgs e )
		{
			// Double buffering with all painting done in WM_PAINT stops the texture from
			// flickering when Invalidate redraws it after each slider move.
			this.SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			string [ ] splitString;
			// Element 0 is the executable path, so one element means no texture path was passed.
			String[ ] args = Environment.GetCommandLineArgs();

			// no args
			if ( args.Length == 1 )
			{
				MessageBox.Show( "No texture name passed to this executable as an argument" );
				Close();
				return;
			}

			textureExists = false;
			// Argument 1 is the texture to load and argument 2 the path to save to; the save path
			// is optional.
			originalTexturePath = args[ 1 ];
			saveAsPath = args.Length > 2 ? args[ 2 ] : "";
			// The texture is painted straight onto the form in the picture box's place, so the box
			// itself is not shown.
			pictureBox1.Hide();
			rectanglePlaceHolder = this.pictureBox1.Bounds;
			try
			{
				if ( File.Exists( originalTexturePath ) )
				{
					texturePreview = new Bitmap( originalTexturePath );
				}
				else
				{
					MessageBox.Show( "Texture does not exist!", originalTexturePath );
					Close();
					return;
				}
			}
			catch
			{
				// Reached when loading args[1] throws; retries with its first space-separated
				// token, for when more than a path ended up in that argument.
				originalTexturePath = args[ 1 ];
				splitString = args[ 1 ].Split( ' ' );

				if ( File.Exists( splitString[ 0 ] ) )
				{
					originalTexturePath = splitString[ 0 ];
					texturePreview = new Bitmap( splitString[ 0 ] );
				}
				else
				{
					// If the first token is not a file either, the window closes with no message;
					// textureExists is still false, so nothing is saved.
					Close();
					return;
				}
			}

			// Initialize Help functionality
			helpProvider1.SetHelpNavigator( this, HelpNavigator.Topic );
			helpProvider1.SetShowHelp( this, true );
			helpProvider1.SetHelpKeyword( this, "html\\TextureEditDialog.htm" );
			helpProvider1.SetHelpString( this, "html\\TextureEditDialog.htm" );

			// An optional fourth argument names the help folder, its last character (a trailing
			// quote or separator) trimmed. Without it, the third space-separated token of args[1],
			// with a trailing quote trimmed, is used instead. If neither works, help is left unset.
			try
			{
				string str = args[3];
				str = str.Remove(str.Length - 1, 1);
				helpProvider1.HelpNamespace = str + "\\Zenberel Help.chm";
				helpFile = helpProvider1.HelpNamespace;
			}
			catch
			{
				try
				{
					// if the application browse path contains a dir with a space in it, args[1] will no longer work
					string[] tokens = args[1].Split(' ');
					string helpFolder = tokens[2].TrimEnd(new char[] { '"' });
					helpFile = helpFolder + @"\Articad Help.chm";

					helpProvider1.HelpNamespace = helpFile;
				}

				catch
				{
				}
			}

			// Set only here, after a bitmap has loaded, so a failed load closes without any
			// attempt to save.
			textureExists = true;

			this.Text = "Texture Edit Version 1.1";
			m_Modified = false;
			// Starts with no colour matrix or gamma, so the texture first paints unchanged until a
			// slider moves.
			m_Attributes = new System.Drawing.Imaging.ImageAttributes();
			this.UpdateStyles();
			ToolTip toolTip = new ToolTip();
			toolTip.AutoPopDelay = 5000;
			toolTip.InitialDelay = 50;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;

			toolTip.SetToolTip( this.RevertButton, "Restore image to original version. The image will not be saved to the user directory when exiting, until changes are made." );
			toolTip.SetToolTip( this.XFlipButton, "Flip the image horizontally" );
			toolTip.SetToolTip( this.YFlipButton, "Flip the image vertically" );
			toolTip.SetToolTip( this.Rotate90Button, "Rotate 90 degrees clockwise" );
			toolTip.SetToolTip( this.helpButton, "Information about this dialog" );
			toolTip.SetToolTip( this.ContrastSlide, "Drag the slider to alter the contrast" );
			toolTip.SetToolTip( this.BrightnessSlide, "Drag the slider to alter the brightness" );
			toolTip.SetToolTip( this.SaturationSlide, "Drag the slider to alter the saturation" );
			toolTip.SetToolTip( this.HueSlide, "Drag the slider to alter the colour/hue" );
			toolTip.SetToolTip( this.GammaSlide, "Drag the slider to apply gamma to the image" );
			toolTip.SetToolTip( this.okButton, "Save changes to User directory" );
			toolTip.SetToolTip( this.cancelButton, "Ignore changes, no saving will take place" );
		}

		private void XFlipButton_Click ( object sender, EventArgs e )
		{
			// Mirrors left to right by rewriting the bitmap's pixels, so the change is kept in the
			// saved copy.
			texturePreview.RotateFlip( RotateFlipType.RotateNoneFlipX );
			m_Modified = true;
			this.Invalidate();
		}

		private void YFlipButton_Click ( object sender, EventArgs e )
		{
			// Turning 180 degrees flips both axes and the X flip undoes the horizontal part, so
			// only a top-to-bottom mirror remains.
			texturePreview.RotateFlip( RotateFlipType.Rotate180FlipX );
			m_Modified = true;
			this.Invalidate();
		}

		private void Rotate90Button_Click ( object sender, EventArgs e )
		{
			// Turns clockwise and swaps width and height; the paint still stretches it into the
			// fixed square, and the save uses the new size.
			texturePreview.RotateFlip( RotateFlipType.Rotate90FlipNone );
			m_Modified = true;
			this.Invalidate();
		}

		/// <summary>
		/// Returns an identity 5x5 colour matrix with two entries put in column x, so channel x
		/// takes d1 times channel y1 plus d2 times channel y2 on top of itself. In the row-vector
		/// form used here, out[c] = sum of in[i] * m[i][c]; for example ShearBlue(0.5, 0) gives
		/// blue + 0.5 * red.
		/// </summary>
		private float [ ][ ] ShearColour ( int x, int y1, float d1, int y2, float d2 )
		{
			float [ ][ ] Mfloaty = new float[ 5 ][ ];
			for ( int h = 0; h < 5; h++ )
			{
				Mfloaty[ h ] = new float[ 5 ];
				Mfloaty[ h ][ h ] = 1;
			}
			Mfloaty[ y1 ][ x ] = d1;
			Mfloaty[ y2 ][ x ] = d2;
			return Mfloaty;
		}

		private float [ ][ ] ShearRed ( float green, float blue )
		{
			return ShearColour( 0, 1, green, 2, blue );
		}
		private float [ ][ ] ShearGreen ( float red, float blue )
		{
			return ShearColour( 1, 0, red, 2, blue );
		}
		private float [ ][ ] ShearBlue ( float red, float green )
		{
			return ShearColour( 2, 0, red, 1, green );
		}

		/// <summary>
		/// Builds a rotation by fAngle degrees in the plane of channels x and y, leaving the other
		/// channels and alpha alone. At 0 degrees it is the identity; at 90, channel x takes minus
		/// channel y, and channel y takes channel x.
		/// </summary>
		private float [ ][ ] RotateColour ( float fAngle, int x, int y )
		{
			fAngle *= ( float )Math.PI / 180.0f; // convert to radians
			float [ ][ ] Mfloaty = new float[ 5 ][ ];
			int h;
			for ( h = 0; h < 5; h++ )
			{
				Mfloaty[ h ] = new float[ 5 ];
				Mfloaty[ h ][ h ] = 1;
			}
			Mfloaty[ x ][ x ] = ( float )Math.Cos( fAngle );
			Mfloaty[ y ][ y ] = Mfloaty[ x ][ x ];
			float sine = ( float )Math.Sin( fAngle );
			Mfloaty[ y ][ x ] = sine;
			Mfloaty[ x ][ y ] = -sine;
			return Mfloaty;
		}

		/// <summary>
		/// Turns within the blue/green plane, which is a turn about the red axis; RotateGreen uses
		/// red/blue and RotateBlue uses green/red.
		/// </summary>
		private float [ ][ ] RotateRed ( float fAngle )
		{
			return RotateColour( fAngle, 2, 1 );
		}
		private float [ ][ ] RotateGreen ( float fAngle )
		{
			return RotateColour( fAngle, 0, 2 );
		}
		private float [ ][ ] RotateBlue ( float fAngle )
		{
			return RotateColour( fAngle, 1, 0 );
		}

		/// <summary>
		/// Composes two colour matrices so that, in GDI+'s row-vector form, thismatrix acts first
		/// and matrix second. Only columns 0 to 3 are summed, each over all five terms; column 4 of
		/// every result, corner [4][4] included, stays zero.
		/// </summary>
		private float [ ][ ] MultiplyMatrices ( float [ ][ ] thismatrix, float [ ][ ] matrix )
		{
			float [ ][ ] result = new float[ 5 ][ ];

			for ( int h = 0; h < 5; h++ )
			{
				result[ h ] = new float[ 5 ];
				for ( int w = 0; w < 4; w++ )
				{
					float x = 0;
					for ( int i = 0; i < 5; i++ )
					{
						x += thismatrix[ h ][ i ] * matrix[ i ][ w ];
					}

					result[ h ][ w ] = x;
				}
			}
			return result;
		}

		/// <summary>
		/// Applies m to a four-entry colour (R, G, B, A) as a row vector with an implied fifth
		/// entry of 1, so row 4 of m adds its offsets. The identity matrix returns v unchanged.
		/// </summary>
		private float [ ] TransformVector ( float [ ][ ] m, float [ ] v )
		{
			float [ ] res = new float[ 4 ];
			for ( int x = 0; x < 4; x++ )
			{
				res[ x ] = m[ 4 ][ x ];
				for ( int i = 0; i < 4; i++ )
				{
					res[ x ] += v[ i ] * m[ i ][ x ];
				}
			}
			return res;
		}

		/// <summary>
		/// Builds preHue and postHue once, before NotifyView first uses them. preHue turns colour
		/// space 45 degrees about red, then -35 degrees about green, then shears blue so the
		/// luminance gray vector lands on the blue axis; postHue applies the reverse shear and
		/// turns in reverse order. A turn about blue placed between the two therefore changes hue
		/// while leaving the gray axis where it was.
		/// </summary>
		private void InitHue ()
		{
			float angle = 35.0f;
			if ( !initialized )
			{
				initialized = true;
				// Rotate around the red axis by 45 degrees
				float [ ][ ] Rot1 = RotateRed( 45 );
				float [ ][ ] Mfloaty = MultiplyMatrices( Rot1, preHue );
				// Counter-rotate around the green axis by 35 degrees
				float [ ][ ] Rot2 = RotateGreen( -angle );
				float [ ][ ] Mat2 = MultiplyMatrices( Mfloaty, Rot2 );
				// At this point, the "Gray Vector" should be on the blue axis
				// Skew the blue axis into the red axis so that the "Gray Vector" follows.
				float [ ] vector = new float[ ]{ lumR, lumG, lumB, 1 };
				float [ ] grayVector = TransformVector( Mat2, vector );
				// The gray vector's red and green parts, each divided by its blue part; shearing
				// blue by these ratios moves the vector onto the blue axis.
				float gx = grayVector[ 0 ] / grayVector[ 2 ];
				float gy = grayVector[ 1 ] / grayVector[ 2 ];
				float [ ][ ] Bshear = ShearBlue( gx, gy );
				float [ ][ ] Mpre = MultiplyMatrices( Mat2, Bshear );
				this.preHue = Mpre;
				float [ ][ ] Bshear2 = ShearBlue( -gx, -gy );
				// The negated shear undoes Bshear, so postHue starts by reversing the last step of
				// preHue.
				float [ ][ ] Mpost = MultiplyMatrices( Bshear2, postHue );
				// Now rotate back around the green axis
				float [ ][ ] Rot3 = RotateGreen( angle );
				float [ ][ ] Mpost2 = MultiplyMatrices( Mpost, Rot3 );
				float [ ][ ] Rot4 = RotateRed( -45 );
				float [ ][ ] Mpost3 = MultiplyMatrices( Mpost2, Rot4 );
				this.postHue = Mpost3;
			}
		}

		private void NotifyView ()
		{
			// Set before anything else, so the calls from SetNeutral also mark the texture
			// modified; callers that mean "unchanged" clear it afterwards.
			m_Modified = true;

			// Contrast amount.
			float [ ][ ] MfloatContrast = {
											new float[ ] { ContrastSlide.Value * .05F, 0, 0, 0, 0},
											new float[ ] { 0, ContrastSlide.Value * .05F, 0, 0, 0},
											new float[ ] { 0, 0, ContrastSlide.Value * .05F, 0, 0},
											new float[ ] { 0, 0, 0, 1,                  0},
											new float[ ] { 0, 0, 0, 0,                  1}

										};
			// Brightness amount.
			float [ ][ ] MfloatBrightness =
							{
											new float[ ] { 1,      0,      0,      0, 0},
											new float[ ] { 0,      1,      0,      0, 0},
											new float[ ] { 0,      0,      1,      0, 0},
											new float[ ] { 0,      0,      0,      1, 0},
											new float[ ] { BrightnessSlide.Value * .05F, BrightnessSlide.Value * .05F, BrightnessSlide.Value * .05F,      0, 1}
							};

			// Saturation amount.
			float sat = SaturationSlide.Value * .05F;
			// bc is the share of each output channel drawn from luminance. At sat 1.0 bc is 0 and
			// the matrix is the identity on RGB; at sat 0 every channel becomes 0.3086R + 0.6094G
			// + 0.0820B, a gray; at sat 2.0 bc is -1, pushing colours away from gray.
			float bc = 1.0f - ( sat );
			float bcR = lumR * bc;
			float bcG = lumG * bc;
			float bcB = lumB * bc;

			float [ ][ ] Mfloatsat = {
											new float[ ] {bcR + sat, bcR,          bcR,          0, 0},
											new float[ ] { bcG,      bcG + sat,    bcG,          0, 0},
											new float[ ] { bcB,      bcB,          bcB + sat,          0, 0},
											new float[ ] { 0,        0,            0,            1, 0},
											new float[ ] { 0,        0,            0,            0, 1}
										};

			// Now concatenate all the transformations together.
			float [ ][ ] MfloatbrightContrast = MultiplyMatrices( MultiplyMatrices( MfloatContrast, MfloatBrightness ), Mfloatsat );

			// Must run before preHue and postHue are read. Taken together, the order is contrast,
			// brightness, saturation, then the hue turn; for example, a value of 0.5 with contrast
			// 40 (factor 2.0) and brightness 5 (offset 0.25) becomes 0.5 * 2.0 + 0.25 = 1.25
			// before saturation.
			InitHue();
			float [ ][ ] MfloatPreHue = MultiplyMatrices( MfloatbrightContrast, preHue );
			// Slider value times 4 gives degrees, so 10 turns hue 40 degrees about the blue axis,
			// which preHue has lined up with gray.
			float [ ][ ] MfloatHueRotate = RotateBlue( HueSlide.Value * 4 );
			float [ ][ ] MfloatPosthue = MultiplyMatrices( MfloatPreHue, MfloatHueRotate );

			float [ ][ ] M = MultiplyMatrices( MfloatPosthue, postHue );

			System.Drawing.Imaging.ColorMatrix mat = new System.Drawing.Imaging.ColorMatrix( M );
			// A new ImageAttributes replaces the old one, which is released, so no earlier gamma or
			// matrix setting carries over.
			m_Attributes.Dispose();
			m_Attributes = new System.Drawing.Imaging.ImageAttributes();
			// Gamma is stored beside the colour matrix on the same ImageAttributes and applied
			// with it on each draw.
			m_Attributes.SetGamma( GammaSlide.Value * .05F );
			m_Attributes.SetColorMatrix( mat, System.Drawing.Imaging.ColorMatrixFlag.Default,
				System.Drawing.Imaging.ColorAdjustType.Default );
			this.Invalidate();
		}

		private float [ ][ ] Multiply ( float [ ][ ] f1, float [ ][ ] f2 )
		{
			float [ ][ ] Mfloaty = new float[ 5 ][ ];
			int j;
			for ( j = 0; j < 5; j++ )
				Mfloaty[ j ] = new float[ 5 ];

			int size = 5;
			float [ ] column = new float[ 5 ];
			for ( int iStart = 0; iStart < 5; iStart++ )
			{
				for ( int iRowStart = 0; iRowStart < 5; iRowStart++ )
				{
					column[ iRowStart ] = f1[ iRowStart ][ iStart ];
				}
				for ( int iRowStart = 0; iRowStart < 5; iRowStart++ )
				{
					float [ ] row = f2[ iRowStart ];
					float ans = 0;
					for ( j = 0; j < size; j++ )
					{
						ans += row[ j ] * column[ j ];
					}
					Mfloaty[ iRowStart ][ iStart ] = ans;
				}
			}
			return Mfloaty;
		}

		private void trackBar4_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void trackBar2_Scroll_1 ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void button4_Click ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void ContrastSpin_SelectedItemChanged ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void BrightnessSlide_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void SaturationSlide_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void HueSlide_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void GammaSlide_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		private void ContrastSlide_Scroll ( object sender, EventArgs e )
		{
			NotifyView();
		}

		/// <summary>
		/// Puts every slider back at the value that leaves the texture unchanged and rebuilds the
		/// attributes to match. Through NotifyView this also sets m_Modified, so callers must clear
		/// it afterwards.
		/// </summary>
		private void SetNeutral ()
		{
			ContrastSlide.Value = 20;
			BrightnessSlide.Value = 0;
			SaturationSlide.Value = 20;
			HueSlide.Value = 0;
			GammaSlide.Value = 20;
			NotifyView();
		}

		private void Form1_Paint ( object sender, PaintEventArgs e )
		{
			// Stretches the whole bitmap into the placeholder rectangle while applying the current
			// colour matrix and gamma, then draws a one-pixel black frame around it.
			Graphics graph = e.Graphics;
			// Draw the image in the picture box.
			graph.DrawImage( texturePreview, rectanglePlaceHolder,
				0,
				0,
				texturePreview.Width,
				texturePreview.Height,
				GraphicsUnit.Pixel,
				m_Attributes );
			System.Drawing.Pen blackPen = new Pen( Color.Black, 1 );
			graph.DrawRectangle( blackPen, rectanglePlaceHolder );
			blackPen.Dispose();
		}

		/// <summary>
		/// RevertButton handler. It reloads texturePreview from the original texture, undoing flips
		/// and rotations, and resets the sliders. Clearing m_Modified stops the close from saving
		/// until something else changes.
		/// </summary>
		private void RevertButton_Click ( object sender, EventArgs e )
		{
			// With nothing changed there is nothing to undo, so the file is not reloaded.
			if ( m_Modified )
			{
				texturePreview.Dispose();
				texturePreview = new Bitmap( originalTexturePath );
				SetNeutral();
				// Must follow SetNeutral, because NotifyView has just set m_Modified again.
				m_Modified = false;
			}

			return;
		}

		private void pictureBox1_Click ( object sender, EventArgs e )
		{
		}

		/// <summary>
		/// Saves the edited texture when the window closes, and does nothing unless a texture path
		/// and a save path were given, the texture loaded, and something changed. The argument
		/// count is checked before saveAsPath because when Form1_Load stopped at "no arguments",
		/// saveAsPath is still null.
		/// </summary>
		protected void CloseFunctionality ( )
		{
			try
			{
				string [ ] args = Environment.GetCommandLineArgs();

				// No args
				if ( args.Length == 1 )
				{
					return;
				}

				if ( saveAsPath.Length == 0 )
				{
					return;
				}

				if ( textureExists == false )
				{
					return;
				}

				if ( m_Modified == false )
				{
					return;
				}

				// A fresh 24-bit RGB bitmap of the current size, with no alpha channel, receives
				// the texture as drawn through the colour attributes.
				Bitmap nBitmap = new Bitmap( texturePreview.Width, texturePreview.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb );

				// Copies the DPI so the saved file keeps the source's resolution rather than the
				// new bitmap's default.
				nBitmap.SetResolution( texturePreview.HorizontalResolution, texturePreview.VerticalResolution );

				System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage( nBitmap );

				Rectangle dstRectangle = new Rectangle( 0, 0, texturePreview.Width, texturePreview.Height );

				// Drawing at 1:1 through m_Attributes bakes the colour matrix and gamma into the
				// pixels; flips and turns are already in texturePreview.
				graph.DrawImage( texturePreview, dstRectangle,
					0,
					0,
					texturePreview.Width,
					texturePreview.Height,
					GraphicsUnit.Pixel,
					m_Attributes );
				graph.Dispose();

				// Create the directory if it does not exist yet.
				try
				{
					// args[2] is the same string as saveAsPath here, since a non-empty saveAsPath
					// only comes from a third argument.
					string path = Path.GetDirectoryName( args[ 2 ] );
					if ( !Directory.Exists( path ) )
					{
						Directory.CreateDirectory( path );
					}
				}
				catch ( System.Exception e )
				{
					MessageBox.Show( this, "Something stopped TextureEdit.exe checking if a directory exists", e.ToString() );
				}

				string extension = Path.GetExtension( saveAsPath );
				extension = extension.ToLower();

				// BMP is the fallback, so a missing or unlisted extension such as ".tga" still
				// gets BMP data under that name; the lowercasing above makes ".JPG" match.
				System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Bmp;

				if ( extension.CompareTo( ".jpg" ) == 0 )
					format = System.Drawing.Imaging.ImageFormat.Jpeg;

				else if ( extension.CompareTo( ".jpeg" ) == 0 )
					format = System.Drawing.Imaging.ImageFormat.Jpeg;

				else if ( extension.CompareTo( ".png" ) == 0 )
					format = System.Drawing.Imaging.ImageFormat.Png;

				else if ( extension.CompareTo( ".gif" ) == 0 )
					format = System.Drawing.Imaging.ImageFormat.Gif;

				else if ( extension.CompareTo( ".bmp" ) == 0 )
					format = System.Drawing.Imaging.ImageFormat.Bmp;


				// Save the file to the requested path.
				nBitmap.Save( saveAsPath, format );
				nBitmap.Dispose();
			}
			catch
			{
				// Any failure while building or saving the copy ends here; the window still closes
				// afterwards.
				MessageBox.Show( "Could not save the file", saveAsPath );
			}
		}

		/// <summary>
		/// e.Cancel is never set, so the window closes whether or not the save succeeds.
		/// </summary>
		private void Form1_Closing ( object sender, CancelEventArgs e )
		{
			CloseFunctionality();
		}

		private void helpButton_Click ( object sender, EventArgs e )
		{
			// With help left unset, "?" opens nothing.
			if ( helpFile != null )
				Help.ShowHelp( this, helpFile, "html\\TextureEditDialog.htm" );
		}

		private void okButton_Click ( object sender, EventArgs e )
		{
			// Closing runs CloseFunctionality, which saves if anything changed.
			this.Close();
		}

		private void cancelButton_Click ( object sender, EventArgs e )
		{
			// Only the sliders are reset; flips and turns stay in the bitmap, but clearing
			// m_Modified means the close below saves none of it.
			if ( m_Modified )
			{
				SetNeutral();
				// Needed after SetNeutral, which sets the flag through NotifyView.
				m_Modified = false;
			}

			this.Close();

			return;
		}
	}
}
