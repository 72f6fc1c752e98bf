/*
 * Static helpers that append text lines to log files under Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR.
 * WriteLog writes the bare message to SavingLog.txt, and WriteErrorLog prefixes the current date
 * and time and writes to "<PRODUCTNAMEDIR>ErrorLog.txt". FileMode.Append creates a missing file
 * but not a missing folder, so in that case the call returns false. Neither method throws; any
 * failure just returns false.
 */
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
			string strLogPath;
			try
			{
				strLogPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strLogPath = strLogPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt";

				System.IO.FileStream objLogFile = new System.IO.FileStream(@strLogPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(objLogFile);
				objWriter.WriteLine(strMessage);
				objWriter.Close();
				objLogFile.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}

		public static bool WriteErrorLog(string strMessage) 
		{
			string strLogPath;
			try
			{
				strLogPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strLogPath = strLogPath + "/" + Constants.PRODUCTROOTDIR + "/" + Constants.PRODUCTNAMEDIR +"/"+ Constants.PRODUCTNAMEDIR+"ErrorLog.txt";

				System.IO.FileStream objLogFile = new System.IO.FileStream(@strLogPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				System.IO.StreamWriter objWriter = new System.IO.StreamWriter(objLogFile);
				objWriter.WriteLine(DateTime.Now.ToString()+" "+strMessage);
				objWriter.Close();
				objLogFile.Close();
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}
}
