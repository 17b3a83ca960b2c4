using System;

namespace LanvaNor
{
	public partial class LanvaNormizer
	{
		public void FileNewRobotic() { throw new NotImplementedException(); }
		public void FileNewCAM() { throw new NotImplementedException(); }
		public void FileOpen() { throw new NotImplementedException(); }
		public void FileOpenWithFileName(string FileName) { throw new NotImplementedException(); }
		public void FileWrite(string Path) { throw new NotImplementedException(); }
		public void FileSave() { throw new NotImplementedException(); }
		public int FileSaveAs() { throw new NotImplementedException(); }
		public bool FileOpenRobotCam() { throw new NotImplementedException(); }
		public bool FileOpenRobotConfig() { throw new NotImplementedException(); }
		public void FileOpenJetControlMCConfig() { throw new NotImplementedException(); }
		public void FileExportCAM() { throw new NotImplementedException(); }
		public void FileWriteCAM(string Path, bool quiet) { throw new NotImplementedException(); }
		public void HTMLHelp_Click() { throw new NotImplementedException(); }
		public void License_Base_Click() { throw new NotImplementedException(); }
		public void License_Optimize_Curves_Click() { throw new NotImplementedException(); }
		public void License_3D_Viewer_Click() { throw new NotImplementedException(); }
		public void License_Robotics_Click() { throw new NotImplementedException(); }
		public void License_HC_Click() { throw new NotImplementedException(); }
		public void License_GA_Click() { throw new NotImplementedException(); }
		public void About_Click() { throw new NotImplementedException(); }
	}
}
