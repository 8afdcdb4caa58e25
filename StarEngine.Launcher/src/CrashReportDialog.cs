/*
 * Shows a dialog with an exception's type, message and stack trace, and lets the user open their
 * mail client with a prefilled report. The constructor builds the controls and then sets the
 * Exception property, whose setter fills the read-only text box. The mail link and the mail icon
 * both call SendMail, which reads that text box, percent-encodes a few reserved characters and
 * opens a mailto URI cut to 1000 characters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace StarEngine.Launcher {
	public class CrashReportDialog : Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.TextBox ExceptionDescriptionTextBox;
		private System.Windows.Forms.PictureBox ErrorIconPictureBox;
		private System.Windows.Forms.LinkLabel SendMailLinkLabel;
		private System.Windows.Forms.PictureBox MailIconPictureBox;

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( CrashReportDialog ) );
			this.CloseButton = new System.Windows.Forms.Button();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.ExceptionDescriptionTextBox = new System.Windows.Forms.TextBox();
			this.SendMailLinkLabel = new System.Windows.Forms.LinkLabel();
			this.ErrorIconPictureBox = new System.Windows.Forms.PictureBox();
			this.MailIconPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.ErrorIconPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MailIconPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// CloseButton
			// 
			this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseButton.Location = new System.Drawing.Point( 376, 256 );
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size( 80, 24 );
			this.CloseButton.TabIndex = 1;
			this.CloseButton.Text = "閉じる";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler( this.CloseButton_Click );
			// 
			// TitleLabel
			// 
			this.TitleLabel.AutoSize = true;
			this.TitleLabel.Font = new System.Drawing.Font( "MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 128 ) ) );
			this.TitleLabel.Location = new System.Drawing.Point( 56, 24 );
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size( 181, 12 );
			this.TitleLabel.TabIndex = 2;
			this.TitleLabel.Text = "Star Engine がクラッシュしました!";
			// 
			// ExceptionDescriptionTextBox
			// 
			this.ExceptionDescriptionTextBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.ExceptionDescriptionTextBox.Location = new System.Drawing.Point( 16, 64 );
			this.ExceptionDescriptionTextBox.Multiline = true;
			this.ExceptionDescriptionTextBox.Name = "ExceptionDescriptionTextBox";
			this.ExceptionDescriptionTextBox.ReadOnly = true;
			this.ExceptionDescriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ExceptionDescriptionTextBox.Size = new System.Drawing.Size( 440, 128 );
			this.ExceptionDescriptionTextBox.TabIndex = 3;
			// 
			// SendMailLinkLabel
			// 
			this.SendMailLinkLabel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.SendMailLinkLabel.AutoSize = true;
			this.SendMailLinkLabel.LinkArea = new System.Windows.Forms.LinkArea( 0, 13 );
			this.SendMailLinkLabel.Location = new System.Drawing.Point( 56, 216 );
			this.SendMailLinkLabel.Name = "SendMailLinkLabel";
			this.SendMailLinkLabel.Size = new System.Drawing.Size( 292, 17 );
			this.SendMailLinkLabel.TabIndex = 0;
			this.SendMailLinkLabel.TabStop = true;
			this.SendMailLinkLabel.Text = "作者あてにメールで報告する (ご協力をよろしくお願いします)";
			this.SendMailLinkLabel.UseCompatibleTextRendering = true;
			this.SendMailLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.SendMailLinkLabel_LinkClicked );
			// 
			// ErrorIconPictureBox
			// 
			this.ErrorIconPictureBox.Image = ( (System.Drawing.Image)( resources.GetObject( "ErrorIconPictureBox.Image" ) ) );
			this.ErrorIconPictureBox.Location = new System.Drawing.Point( 16, 16 );
			this.ErrorIconPictureBox.Name = "ErrorIconPictureBox";
			this.ErrorIconPictureBox.Size = new System.Drawing.Size( 32, 32 );
			this.ErrorIconPictureBox.TabIndex = 4;
			this.ErrorIconPictureBox.TabStop = false;
			// 
			// MailIconPictureBox
			// 
			this.MailIconPictureBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.MailIconPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.MailIconPictureBox.Image = ( (System.Drawing.Image)( resources.GetObject( "MailIconPictureBox.Image" ) ) );
			this.MailIconPictureBox.Location = new System.Drawing.Point( 16, 208 );
			this.MailIconPictureBox.Name = "MailIconPictureBox";
			this.MailIconPictureBox.Size = new System.Drawing.Size( 32, 32 );
			this.MailIconPictureBox.TabIndex = 5;
			this.MailIconPictureBox.TabStop = false;
			this.MailIconPictureBox.Click += new System.EventHandler( this.MailIconPictureBox_Click );
			// 
			// CrashReportDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 472, 293 );
			this.Controls.Add( this.MailIconPictureBox );
			this.Controls.Add( this.ErrorIconPictureBox );
			this.Controls.Add( this.SendMailLinkLabel );
			this.Controls.Add( this.ExceptionDescriptionTextBox );
			this.Controls.Add( this.TitleLabel );
			this.Controls.Add( this.CloseButton );
			this.Name = "CrashReportDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Star Engine Crash Report";
			( (System.ComponentModel.ISupportInitialize)( this.ErrorIconPictureBox ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.MailIconPictureBox ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		public CrashReportDialog()
			: this( null ) {
		}

		public CrashReportDialog( Exception e ) {
			InitializeComponent();

			// This must run after InitializeComponent because the setter writes to the text box,
			// which does not exist before then.
			Exception = e;
		}

		private Exception exception;
		public Exception Exception {
			get {
				return exception;
			}
			set {
				exception = value;
				// A null exception leaves the text box unchanged, so the parameterless constructor
				// shows an empty report.
				if( value == null ) {
					return;
				}

				// This reports the version of the executing assembly, meaning the launcher itself.
				Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
				List<string> lines = new List<string>();
				lines.Add( "Version: " + version.ToString() );
				lines.Add( "" );
				lines.Add( value.GetType().Name );
				lines.Add( "" );
				lines.Add( value.Message );
				lines.Add( "" );
				lines.Add( value.StackTrace );

				ExceptionDescriptionTextBox.Lines = lines.ToArray();
			}
		}

		private void CloseButton_Click( object sender, EventArgs e ) {
			Close();
		}

		private void SendMailLinkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e ) {
			SendMail();
		}

		private void MailIconPictureBox_Click( object sender, EventArgs e ) {
			SendMail();
		}

		private void SendMail() {
			string mailTo = "crash-report@mail.example";
			string subject = "Star Engine Crash Report";
			string mail = "(発生状況など、なんでもご記入ください。)" + Environment.NewLine
						+ "" + Environment.NewLine
						+ "" + Environment.NewLine
						+ "エラーの詳細:" + Environment.NewLine
						+ "" + Environment.NewLine
						+ ExceptionDescriptionTextBox.Text;
			string mailtoScheme = string.Format( "mailto:{0}?subject={1}&body={2}", UrlEncodeForMail( mailTo ), UrlEncodeForMail( subject ), UrlEncodeForMail( mail ) );
			// Only the first 1000 characters of the URI are kept, so the end of a long stack trace
			// is dropped from the mail body.
			if( 1000 < mailtoScheme.Length ) {
				mailtoScheme = mailtoScheme.Substring( 0, 1000 );
			}
			System.Diagnostics.Process.Start( mailtoScheme );
		}

		private string UrlEncodeForMail( string str ) {
			// '%' has to be replaced first, or the escapes added by later replacements would be
			// encoded again: "\n" would become "%0A" and then "%250A".
			string encoded = str.Replace( "%", "%25" );
			encoded = encoded.Replace( "\r", "%0D" );
			encoded = encoded.Replace( "\n", "%0A" );
			encoded = encoded.Replace( "&", "%26" );
			encoded = encoded.Replace( "=", "%3D" );
			encoded = encoded.Replace( "?", "%3F" );
			encoded = encoded.Replace( ",", "%2C" );
			return encoded;
		}
	}
}
