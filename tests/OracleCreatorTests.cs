/*
 * Runs CreateSamples twice through OracleCreator on a new temporary file, then has the shared
 * AssertSamples read it back with SQLite, checking that each table holds its rows only once.
 */
using System;
using System.IO;
using ADONETUtilities;
using Xunit;

namespace ADONETUtilities.Tests
{
	public class OracleCreatorTests
	{
		[Fact]
		public void CreateSamplesBuildsTables()
		{
			string strFile = Path.Combine(Path.GetTempPath(), "Oracle" + Guid.NewGuid().ToString("N") + ".db");
			OracleCreator oCreator = new OracleCreator();
			Assert.True(oCreator.Connect(strFile, "scott", "tiger"));
			Assert.True(new SampleCreator(null, oCreator).CreateSamples());
			Assert.True(new SampleCreator(null, oCreator).CreateSamples());
			oCreator.Disconnect();

			SqlServerCreatorTests.AssertSamples(strFile);
			File.Delete(strFile);
		}
	}
}
