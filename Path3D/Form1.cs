/*
 * Starts the Windows Forms app, whose window builds three buttons and then, inside its
 * constructor, creates, initializes and runs the 3D app, routing each click to that app's
 * document. Disposing the form also disposes and closes the 3D app, and a separate comparer orders
 * file paths by last write time.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using LanvaNor;
using SharpDX;
using SharpDX.DXGI;
using DX12GameProgramming;
using SharpDX.Direct3D; using System.Drawing;

public static class Program
{
	private static class Startup
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment, and text rendering must be set before
		/// the first window exists, hence before Run.
		/// </summary>
		[STAThread]static void Main()
{
	System.Windows.Forms.Application.EnableVisualStyles();
	System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
	System.Windows.Forms.Application.Run(new Path3D.Form1());
}

	}
}

public class FileInfoComparer : IComparer
{
	/// <summary>
	/// Each argument's ToString() is read as a path, so sorting with this puts the oldest-written
	/// file first.
	/// </summary>
	public int Compare(object x, object y)
	{
		System.IO.FileInfo xInfo = new System.IO.FileInfo(x.ToString());
		System.IO.FileInfo yInfo = new System.IO.FileInfo(y.ToString());
		return System.DateTime.Compare(xInfo.LastWriteTime, yInfo.LastWriteTime);
	}
}
namespace Path3D
{
	using Path3D;

	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		
		#region Fields

		private LanvaNormizer document;
		private BoxApp boxApp;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button openFileButton;
		private System.Windows.Forms.Button comDialogButton;
		private System.Windows.Forms.Button robotConfigButton;

		#endregion
		#region Constructors

		public Form1()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			this.InitializeComponent();
			this.Show();
			this.boxApp = new BoxApp(Process.GetCurrentProcess().Handle);
			// The button handlers call into this document, so it must be assigned before any
			// click can arrive.
			this.document = boxApp.Document;
			this.boxApp.Initialize();
			this.boxApp.Run();
		}

		#endregion

		#region Event Handling

		private void OnOpenFileClick(object sender, System.EventArgs e)
		{
			document.FileOpen();
		}

		private void OnShowComDialogClick(object sender, System.EventArgs e)
		{ 
			document.ShowCOMDialog();
		}

		private void OnOpenRobotConfigClick(object sender, System.EventArgs e)
		{
			document.FileOpenRobotConfig();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			boxApp.Dispose();
			boxApp.Close();
			base.Dispose(disposing);
			boxApp.Close();
		}

		#endregion

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.openFileButton = new System.Windows.Forms.Button();
			this.comDialogButton = new System.Windows.Forms.Button();
			this.robotConfigButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// openFileButton
			// 
			this.openFileButton.Location = new System.Drawing.Point(12, 46);
			this.openFileButton.Name = App.Text.StringTable.StringEntry000();
			this.openFileButton.Size = new System.Drawing.Size(117, 23);
			this.openFileButton.TabIndex = 0;
			this.openFileButton.Text = App.Text.StringTable.StringEntry001();
			this.openFileButton.UseVisualStyleBackColor = true;
			this.openFileButton.Click += new System.EventHandler(this.OnOpenFileClick);
			// 
			// comDialogButton
			// 
			this.comDialogButton.Location = new System.Drawing.Point(12, 17);
			this.comDialogButton.Name = App.Text.StringTable.StringEntry002();
			this.comDialogButton.Size = new System.Drawing.Size(117, 23);
			this.comDialogButton.TabIndex = 2;
			this.comDialogButton.Text = App.Text.StringTable.StringEntry003();
			this.comDialogButton.UseVisualStyleBackColor = true;
			this.comDialogButton.Click += new System.EventHandler(this.OnShowComDialogClick);
			// 
			// robotConfigButton
			// 
			this.robotConfigButton.Location = new System.Drawing.Point(12, 76);
			this.robotConfigButton.Name = App.Text.StringTable.StringEntry004();
			this.robotConfigButton.Size = new System.Drawing.Size(117, 23);
			this.robotConfigButton.TabIndex = 3;
			this.robotConfigButton.Text = App.Text.StringTable.StringEntry005();
			this.robotConfigButton.UseVisualStyleBackColor = true;
			this.robotConfigButton.Click += new System.EventHandler(this.OnOpenRobotConfigClick);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(245, 110);
			this.Controls.Add(this.robotConfigButton);
			this.Controls.Add(this.comDialogButton);
			this.Controls.Add(this.openFileButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject(App.Text.StringTable.StringEntry006())));
			this.Name = App.Text.StringTable.StringEntry007();
			this.Text = App.Text.StringTable.StringEntry008();
			this.ResumeLayout(false);
		}
	}
}
