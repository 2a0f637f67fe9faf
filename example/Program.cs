/*
 * Command-line entry point that builds the sample database on SQL Server or Oracle. It checks the
 * arguments, shows a progress dialog and connects the matching creator. SampleCreator then fills
 * the database, and the exit code reports the outcome: 0 on success, 1 on failure, 2 on bad
 * arguments.
 */
using System;
using ADONETUtilities;

namespace Example
{
	/// <summary>
	/// Builds the sample database. Arguments: sqlserver|oracle, database or data source, user id,
	/// password.
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if(args.Length != 4 || (args[0] != "sqlserver" && args[0] != "oracle"))
			{
				Console.WriteLine("Usage: Example.exe sqlserver|oracle <database or data source> <user id> <password>");
				return 2;
			}

			ProgressDialog dlg = new ProgressDialog();
			dlg.Show();

			bool bSuccess = false;
			if(args[0] == "sqlserver")
			{
				SQLServerCreator oCreator = new SQLServerCreator();
				// The && runs Connect only after CreateDatabase succeeds. The Oracle path below
				// has no database-creation step and connects straight away.
				if(oCreator.CreateDatabase(args[1], args[2], args[3])
					&& oCreator.Connect(args[1], args[2], args[3]))
				{
					bSuccess = new SampleCreator(dlg, oCreator).CreateSamples();
					oCreator.Disconnect();
				}
			}
			else
			{
				OracleCreator oCreator = new OracleCreator();
				if(oCreator.Connect(args[1], args[2], args[3]))
				{
					bSuccess = new SampleCreator(dlg, oCreator).CreateSamples();
					oCreator.Disconnect();
				}
			}

			Console.WriteLine(bSuccess ? "Sample database created." : "Sample database creation failed.");
			dlg.Close();
			return bSuccess ? 0 : 1;
		}
	}
}
