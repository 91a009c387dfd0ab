/*
 * Runs the built export program end to end. Each test writes users and jobs tables in the form the
 * P4COM stub reads into a fresh temp folder, starts the program with P4PORT pointing there, then
 * checks the CSV and log it leaves. Expected output keeps fields in first-seen order, shows known
 * users by full name and drops a leading "job" from job names.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace P4JobExport.Tests
{
	public class P4JobExportTests
	{
		/// <summary>
		/// alice and carol have full names, bob has no FullName field and erin an empty one, which
		/// the stub returns as the bare word "FullName".
		/// </summary>
		private const string c_strUsers = "User:\talice\nFullName:\tAlice Smith\n\nUser:\tbob\n\nUser:\terin\nFullName:\n\nUser:\tcarol\nFullName:\tCarol Jones\n";


		// runs the built program as a user does, in a new folder, with P4PORT naming p_strPort there
		private static string runExport (string p_strPort, string p_strJobs, params string[] p_args)
		{
			string strFolder = Path.Combine(Path.GetTempPath(), "p4jobexport-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(strFolder, "server"));
			File.WriteAllText(Path.Combine(strFolder, "server", "users"), c_strUsers);
			File.WriteAllText(Path.Combine(strFolder, "server", "jobs"), p_strJobs);

			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "P4JobExport.dll"));
			foreach (string strArg in p_args)
			{
				info.ArgumentList.Add(strArg);
			}
			info.WorkingDirectory = strFolder;
			// A folder that does not exist here makes the stub's Connect throw, which
			// LogsFailedConnect relies on.
			info.Environment["P4PORT"] = Path.Combine(strFolder, p_strPort);
			using (Process process = Process.Start(info))
			{
				// Fails the test if the program runs past 60 seconds.
				Assert.True(process.WaitForExit(60000));
			}
			return strFolder;
		}

		[Fact]
		public void ExportsToNamedFile()
		{
			string strFolder = runExport("server",
				"Job:\tjob000001\nStatus:\topen\nUser:\talice\nDate:\t2026/12/01\nDescription:\n\tFix \"quoted\" paths, again\n\tsecond line\n\n" +
				"Job:\tjob000002\nStatus:\tclosed\nUser:\tbob\nDate:\nSeverity:\tA\nDescription:\tSecond\n\n" +
				"Job:\tBUG-3\nStatus:\topen\nUser:\tdave\nDate:\t2026/12/03\nDescription:\tThird\n",
				"out.csv");

			// Severity comes last because it first appears in the second job. A job lacking a
			// field gets nothing between the commas, while the empty Date becomes a quoted empty
			// string.
			Assert.Equal(
				"Job,Status,User,Date,Description,Severity\n" +
				"\"000001\",\"open\",\"Alice Smith\",\"2026/12/01\",\"Fix \"\"quoted\"\" paths, again\nsecond line\",\n" +
				"\"000002\",\"closed\",\"bob\",\"\",\"Second\",\"A\"\n" +
				"\"BUG-3\",\"open\",\"dave\",\"2026/12/03\",\"Third\",\n",
				File.ReadAllText(Path.Combine(strFolder, "out.csv")));
		}

		[Fact]
		public void ExportsToP4JobsCsvWhenNameIsEmpty()
		{
			string strFolder = runExport("server", "Job:\tjob000001\nUser:\tcarol\n", "");

			Assert.Equal("Job,User\n\"000001\",\"Carol Jones\"\n", File.ReadAllText(Path.Combine(strFolder, "P4Jobs.csv")));
		}

		[Fact]
		public void LogsFailedConnect()
		{
			string strFolder = runExport("missing", "", "out.csv");

			Assert.False(File.Exists(Path.Combine(strFolder, "out.csv")));
			string strLog = File.ReadAllText(Path.Combine(strFolder, "p4jobexport.log"));
			Assert.Contains("Exporting jobs failed: Connect to server failed; check $P4PORT.", strLog);
		}

		[Fact]
		public void LogsJobThatDoesNotParseAndWritesTheOthers()
		{
			// The third job repeats Status and is expected to be left out and logged, while "j2"
			// is written unchanged.
			string strFolder = runExport("server", "Job:\tjob000001\nStatus:\topen\n\nJob:\tj2\nStatus:\topen\n\nJob:\tjob000003\nStatus:\topen\nStatus:\tclosed\n\nJob:\tjob000004\nStatus:\topen\n", "out.csv");

			Assert.Equal("Job,Status\n\"000001\",\"open\"\n\"j2\",\"open\"\n\"000004\",\"open\"\n", File.ReadAllText(Path.Combine(strFolder, "out.csv")));
			string strLog = File.ReadAllText(Path.Combine(strFolder, "p4jobexport.log"));
			Assert.Contains("Parsing job failed", strLog);
			Assert.Contains("Jobs data written to output", strLog);
		}
	}
}
