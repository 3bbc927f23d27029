/*
 * Appends timestamped text lines to a login log file and deletes that file on request. Both
 * methods build the file path lazily from the dbppath setting followed by the file name and cache
 * it in a static field. Exceptions thrown inside either method body are swallowed.
 */
using System;
using System.IO;
using Mibelix.Syleno.Option;

namespace  Mibelix.Syleno.Login
{
	public static class Log
	{
		public static void DoLog( string Text)
		{
			try
			{ 
				// The cached path is built only once; a null setting still yields the bare file
				// name, which then resolves against the working directory.
				if (String.IsNullOrEmpty( mPathLog )  )
            {
                string dBppath = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.dbppath);
                mPathLog = dBppath + LOGFILE;
            }
               if (! String.IsNullOrEmpty( mPathLog )  )
				{ 
					using (StreamWriter sw = new StreamWriter(mPathLog, true))
                    {
                        sw.WriteLine(System.DateTime.Now.ToString() + ": " + Text);
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Eine Zeile aus sFormat mit den Werten (String.Format).
		/// </summary>
		public static void DoLog(string sFormat, params object[] aWerte)
		{
			DoLog(String.Format(sFormat, aWerte));
		}

		public static void ClearLog()
		{
			try
			{ 
				if (String.IsNullOrEmpty( mPathLog )  )
				{ 
                                    string dBppath = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.dbppath);
                                    mPathLog = dBppath + LOGFILE;
				}
               if (! String.IsNullOrEmpty( mPathLog )  )
				{ 
					File.Delete( mPathLog );
				}
			}
			catch{}
		}

		private const string LOGFILE = "Login.log";
		private static string mPathLog = "";

	}
}
