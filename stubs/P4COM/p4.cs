// stand-in for Perforce's P4COM client (a Windows COM component) and the server it talks to:
// $P4PORT names a folder holding the server's data, one file a table ("users", "jobs"),
// each holding specs in Perforce's form format, as "p4 user -o" and "p4 job -o" print them
using System;
using System.Collections;
using System.IO;

namespace P4COM
{
	public class p4
	{
		// members
		protected string m_strRoot = null;

		// kept for the caller, every error throws
		public int ExceptionLevel;


		// public functions
		// output is always tagged
		public void Tagged()
		{
		}

		public void Connect()
		{
			string strPort = Environment.GetEnvironmentVariable("P4PORT");
			if (strPort == null || !Directory.Exists(strPort))
			{
				throw new Exception("Connect to server failed; check $P4PORT.");
			}
			this.m_strRoot = strPort;
		}

		public void Disconnect()
		{
			this.m_strRoot = null;
		}

		// reads the table that the command's first word names, one "Field value" element per field
		public string[] run(string p_strCommand)
		{
			if (this.m_strRoot == null)
			{
				throw new Exception("Not connected to a server.");
			}
			string strFile = Path.Combine(this.m_strRoot, p_strCommand.Split(' ')[0]);
			if (!File.Exists(strFile))
			{
				throw new Exception("Unknown command.");
			}

			ArrayList listTagged = new ArrayList();
			bool bEmpty = false;
			foreach (string strLine in File.ReadAllLines(strFile))
			{
				if (strLine.StartsWith("\t") && listTagged.Count > 0)
				{
					// an indented line adds a line to the last field's value
					int iLast = listTagged.Count - 1;
					listTagged[iLast] = (string)listTagged[iLast] + (bEmpty ? " " : "\n") + strLine.Substring(1);
					bEmpty = false;
				}
				else if (strLine.Trim().Length > 0 && !strLine.StartsWith("#"))
				{
					// "Field:<TAB>value", or "Field:" with its value on the lines below or empty;
					// an empty value gives the field name alone
					int iColon = strLine.IndexOf(':');
					string strValue = strLine.Substring(iColon + 1).Trim();
					listTagged.Add(strLine.Substring(0, iColon) + ((strValue.Length > 0) ? " " + strValue : ""));
					bEmpty = (strValue.Length == 0);
				}
			}
			return (string[])listTagged.ToArray(typeof(string));
		}
	}
}
