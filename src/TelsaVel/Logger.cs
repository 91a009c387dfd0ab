using System;
using System.IO;

namespace TelsaVel
{
	public class Logger
	{
		protected StreamWriter m_stream;
		protected string m_strLogFile = "";

		public Logger (string p_str)
		{
			m_strLogFile = p_str;
			m_stream = new StreamWriter(m_strLogFile, false);
		}

		public void close()
		{
			m_stream.Flush();
			m_stream.Close();
		}

		public void log(string p_str)
		{
			// set prefix
			string strPrefix = DateTime.Now.ToString() + " := ";
			string strOutput = strPrefix + p_str;

			// also, indent following lines of multiline entries so
			// that we can distinguish them from other entries
			strOutput = strOutput.Replace("\n", "\n" + strPrefix);

			// write to log file
			m_stream.WriteLine(strOutput);
		}
	}
}
