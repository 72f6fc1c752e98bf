using System;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
	public class Log
	{
		public Log()
		{
			
		}
		public static bool WriteLog(string strMessage)
		{
			string strConfigPath;
			try
			{
				strConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strConfigPath = strConfigPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt";

				System.IO.FileStream oGIFile = new System.IO.FileStream(@strConfigPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(oGIFile);
				objWriter.WriteLine(strMessage);
				objWriter.Close();
				oGIFile.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

		public static bool WriteErrorLog(string strMessage) 
		{
			string strConfigPath;
			try
			{
				strConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strConfigPath = strConfigPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR +"/"+ Constants.PRODUCTNAMEDIR+"ErrorLog.txt";

				System.IO.FileStream oGIFile = new System.IO.FileStream(@strConfigPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(oGIFile);
				objWriter.WriteLine(DateTime.Now.ToString()+" "+strMessage);
				objWriter.Close();
				oGIFile.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}
}
