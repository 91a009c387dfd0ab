using System;

namespace P4JobExport
{
	class P4JobExport
	{
		// field indices
		private const string c_strField101	= "Job";
		private const string c_strField103_Username	= "User";


		// members
		protected P4COM.p4 m_p4api;
		protected P4User m_p4user;
		protected TelsaVel.Logger m_log;
		protected System.Collections.ArrayList m_listHeadings;
		protected System.Collections.ArrayList m_listJobs;


		// constructor
		private P4JobExport()
		{
			this.m_p4api = new P4COM.p4();
			this.m_log = new TelsaVel.Logger ("p4jobexport.log");
			this.m_listHeadings = new System.Collections.ArrayList();
			this.m_listJobs = new System.Collections.ArrayList();
		}

		// public functions
		// add string to the headings list, if it isn't already there
		protected void addHeading (String p_strField)
		{
			if (!this.m_listHeadings.Contains(p_strField))
			{
				this.m_listHeadings.Add(p_strField);
			}
		}

		// splits string, removing first word
		public static string[] splitString (string p_str)
		{
			string[] strReturn = new string[2];
			int iSpacePos = p_str.IndexOf(' ');
			if (iSpacePos > 0)
			{
				strReturn[0] = p_str.Substring(0, iSpacePos);
				// Everything after the first space is the value, so "Desc fixes the build" gives
				// {"Desc", "fixes the build"}.
				strReturn[1] = p_str.Substring(iSpacePos + 1, p_str.Length - iSpacePos - 1);
			}
			else
			{
				// reached when there is no space or the line starts with one; with no space
				// the field has an empty value
				strReturn[0] = p_str.Split(' ')[0];
				strReturn[1] = (iSpacePos < 0) ? "" : p_str.Split(' ')[1];
			}
			return strReturn;
		}

		// run the export, from invoking command "p4 jobs" to output
		public void runExport (string p_strOutputFile)
		{
			try
			{
				// set up connection
				this.m_p4api.Tagged();
				this.m_p4api.Connect();
				this.m_p4api.ExceptionLevel = 1;
				this.m_log.log("Connection successful, proceeding to fetch users");

				// now set up user list
				this.m_p4user = new P4User(this.m_p4api.run("users"));
				this.m_log.log("User relations created, proceeding to fetch jobs");

				// run P4 command, "p4 jobs -l"
				System.Array arrReturned = this.m_p4api.run("jobs -l");
				this.m_log.log("Jobs retrieved using 'p4 jobs -l', " + arrReturned.Length.ToString() + " data elements found");
				// Added before parsing so Job is always the first CSV column.
				this.addHeading(c_strField101);

				// parse
				long lArrayIndex = 0;
				// Each call consumes one job and advances the index; a job that fails to parse is
				// skipped, and the loop stops at the end of the array or at a first line that is
				// not a Job field.
				while (this.parseJob(arrReturned, ref lArrayIndex)) {}
				this.m_log.log("Jobs data parsed, " + this.m_listJobs.Count.ToString() + " jobs found with " + this.m_listHeadings.Count.ToString() + " distinct fields");

				// write to file
				System.IO.StreamWriter iwFile = new System.IO.StreamWriter((p_strOutputFile.Length > 0) ? p_strOutputFile : "P4Jobs.csv", false);
				string strLine = "";

				// write headings
				for (int i = 0; i < this.m_listHeadings.Count; i++)
				{
					// Headings are in first-seen order across all jobs; generateLine uses the same
					// list so columns line up.
					strLine += "," + (string)this.m_listHeadings[i];
				}
				iwFile.WriteLine(strLine.TrimStart(new char[] {','}));
				this.m_log.log("Job field names written to output");

				// write data
				for (int i = 0; i < this.m_listJobs.Count; i++)
				{
					strLine = ((P4Job)this.m_listJobs[i]).generateLine(this.m_listHeadings);
					iwFile.WriteLine(strLine);
				}

				iwFile.Flush();
				iwFile.Close();
				this.m_log.log("Jobs data written to output");
			}
			catch (Exception e)
			{
				this.m_log.log("Exporting jobs failed: " + e.Message);
			}
			finally
			{
				// disconnect from the P4 server
				this.m_p4api.Disconnect();
				// Runs even if connecting or writing failed; the logger is closed last so earlier
				// messages are kept.
				this.m_log.close();
			}
		}

		// parse job from server response
		protected bool parseJob (System.Array p_array, ref long p_lIndex)
		{
			// need an array to parse
			if (p_array == null || p_lIndex >= p_array.Length)
			{
				return false;
			}

			// get the job, first line is field 101, meaning that this line
			// contains a new job
			bool bReturn = false;
			P4Job jobCurrent;
			string[] strField;
			try
			{
				// get a job object
				jobCurrent = new P4Job();

				// confirm first field
				strField = splitString((string)p_array.GetValue(p_lIndex++));
				if (strField[0] == c_strField101)
				{
					// make sure it's starting a new job
					this.m_log.log("Parsing Job #" + strField[1]);
					// a job named "job000123" is stored as "000123"; other names are kept whole
					jobCurrent.add(strField[0], strField[1].StartsWith("job") ? strField[1].Substring(3) : strField[1]);
				}
				else
				{
					// that wasn't a job!
					this.m_log.log("Parser seems to have lost it's way, at index " + (p_lIndex - 1).ToString());
					return false;
				}

				// continue until all fields parsed
				while (p_lIndex < p_array.Length)
				{
					// get data elements
					strField = splitString((string)p_array.GetValue(p_lIndex));
					// A second Job line ends this job and is left unconsumed for the next parseJob
					// call.
					if (strField[0] != c_strField101)
					{
						// store the heading if we don't already have it
						this.addHeading(strField[0]);

						// look up user's fullname if field is username
						string strProcessed = strField[1];
						if (strField[0] == c_strField103_Username)
						{
							strProcessed = this.m_p4user.getName(strField[1]);
						}

						// put the data in the job
						jobCurrent.add(strField[0], strProcessed);
						p_lIndex++;
					}
					else
					{
						// this is another job, stop looking
						break;
					}
				}
				this.m_log.log("Job parsed successfully!");

				// store job
				this.m_listJobs.Add(jobCurrent);
				bReturn = true;
			}
			catch (Exception e)
			{
				// log failure, then skip the rest of this job so later jobs are still parsed
				this.m_log.log("Parsing job failed: " + e.Message);
				while (p_lIndex < p_array.Length && splitString((string)p_array.GetValue(p_lIndex))[0] != c_strField101)
				{
					p_lIndex++;
				}
				bReturn = true;
			}

			// done
			return bReturn;
		}

		// main function
		static void Main (string[] p_args)
		{
			// create export object
			P4JobExport objExport = new P4JobExport();

			// if output file specified, use that
			objExport.runExport((p_args.Length > 0) ? p_args[0] : "");
		}
	}

	class P4Job
	{
		// members
		protected System.Collections.Hashtable m_hashData;


		// constructor
		public P4Job()
		{
			this.m_hashData = new System.Collections.Hashtable();
		}

		// public functions
		public void add(string p_strField, string p_strValue)
		{
			// Values are wrapped in quotes and embedded quotes are doubled; a field repeated
			// within one job throws ArgumentException from Hashtable.Add.
			this.m_hashData.Add(p_strField, "\"" + p_strValue.Replace("\"", "\"\"") + "\"");
		}

		public string get(string p_strField)
		{
			return (string)this.m_hashData[p_strField];
		}

		public string generateLine (System.Collections.ArrayList p_listHeadings)
		{
			string strLine = "";

			// write data
			for (int i = 0; i < p_listHeadings.Count; i++)
			{
				// A job lacking a heading yields null, which concatenates as an empty cell.
				strLine += "," + this.get((string)p_listHeadings[i]);
			}

			return strLine.TrimStart(new char[] {','});
		}
	}
}
