/*
 * Drives SQLServerCreator and then opens the resulting database files directly with SQLite to
 * check what arrived: a new database file, the sample tables and procedures, a caller-defined
 * table with its rows, and a replaced procedure. Connected creates and then connects, in the same
 * order as the example program. Each test uses its own database name. AssertSamples is public and
 * static so that the Oracle test can run the same checks on its own file.
 */
using System;
using System.IO;
using ADONETUtilities;
using Mono.Data.Sqlite;
using Xunit;

namespace ADONETUtilities.Tests
{
	/// <summary>
	/// Runs against the SQL Server stand-in that the README's test command starts, reading back
	/// from its SQLite files in SQLSERVER_DATA.
	/// </summary>
	public class SqlServerCreatorTests
	{
		const string UserId = "sa";
		const string Password = "Sample#1";

		static string DatabaseFile(string strDatabase)
		{
			// If SQLSERVER_DATA is unset, Path.Combine gets null and throws, so every test that
			// reads a file fails.
			return Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA"), strDatabase + ".db");
		}

		public static object Scalar(string strFile, string strSql)
		{
			using(SqliteConnection oConn = new SqliteConnection("Data Source=" + strFile))
			{
				oConn.Open();
				// ExecuteScalar returns SQLite's own types, so counts come back as long (hence 3L
				// and 6L) and concatenations come back as strings.
				return new SqliteCommand(strSql, oConn).ExecuteScalar();
			}
		}

		/// <summary>
		/// The four sample tables, each holding its rows once.
		/// </summary>
		public static void AssertSamples(string strFile)
		{
			// The concatenation packs count, lowest id and highest id into one string: '4 1 4'
			// means four rows with ids from 1 to 4.
			Assert.Equal("4 1 4", Scalar(strFile, "SELECT COUNT(*) || ' ' || MIN(ClassID) || ' ' || MAX(ClassID) FROM Classes"));
			Assert.Equal("Basket-weaving", Scalar(strFile, "SELECT TRIM(ClassName) FROM Classes WHERE ClassID = 1"));
			Assert.Equal(3L, Scalar(strFile, "SELECT COUNT(*) FROM Classroom"));
			// One row whose Description is 488895 characters long, so a long text value must
			// arrive whole.
			Assert.Equal("1 488895", Scalar(strFile, "SELECT COUNT(*) || ' ' || MAX(LENGTH(Description)) FROM LargeDataTest"));
			Assert.Equal("3 1 3", Scalar(strFile, "SELECT COUNT(*) || ' ' || MIN(TeacherID) || ' ' || MAX(TeacherID) FROM Teachers"));
			Assert.Equal("Ms. Baker", Scalar(strFile, "SELECT TRIM(TeacherName) FROM Teachers WHERE TeacherID = 2"));
		}

		static SQLServerCreator Connected(string strDatabase)
		{
			SQLServerCreator oCreator = new SQLServerCreator();
			Assert.True(oCreator.CreateDatabase(strDatabase, UserId, Password));
			Assert.True(oCreator.Connect(strDatabase, UserId, Password));
			return oCreator;
		}

		[Fact]
		public void CreateDatabaseMakesNewAndAcceptsExisting()
		{
			string strDatabase = "Db" + Guid.NewGuid().ToString("N");
			Assert.False(File.Exists(DatabaseFile(strDatabase)));

			SQLServerCreator oCreator = new SQLServerCreator();
			Assert.True(oCreator.CreateDatabase(strDatabase, UserId, Password));
			Assert.True(File.Exists(DatabaseFile(strDatabase)));
			// A second CreateDatabase on the same name must still return true, so an existing
			// database counts as success.
			Assert.True(oCreator.CreateDatabase(strDatabase, UserId, Password));
		}

		[Fact]
		public void CreateSamplesBuildsTablesAndProcedures()
		{
			SQLServerCreator oCreator = Connected("SampleTests");
			Assert.True(new SampleCreator(null, oCreator).CreateSamples());
			// The second run must leave the tables as one run does, with six procedures listed in
			// sysprocedures.
			Assert.True(new SampleCreator(null, oCreator).CreateSamples());
			oCreator.Disconnect();

			AssertSamples(DatabaseFile("SampleTests"));
			Assert.Equal(6L, Scalar(DatabaseFile("SampleTests"), "SELECT COUNT(*) FROM sysprocedures"));
		}

		[Fact]
		public void CreateAndLoadCallersTable()
		{
			SQLServerCreator oCreator = Connected("TableTests");
			TableDefinition oTable = new TableDefinition("Pets");
			// A key that asks for nulls still gets NOT NULL
			oTable.AddField("PetID", typeof(Int32), 0, true, true, true);
			oTable.AddField("Name", typeof(String), 20);
			FieldDefinition oNotes = new FieldDefinition("Notes", typeof(String));
			oNotes.SetMaxLength();
			oTable.AddField(oNotes);
			// The -1 values in PetID do not reach the table, because the assertion below expects
			// the rows numbered 1 and 2 in the order they were added.
			oTable.AddDataRow(new object[]{-1, "Rex", "Barks at the post"});
			// DBNull is stored as NULL, which IFNULL turns into the empty last field of '2|Tom|'.
			oTable.AddDataRow(new object[]{-1, "Tom", DBNull.Value});
			Assert.True(oCreator.CreateTable(oTable));
			Assert.True(oCreator.LoadTable(oTable));

			string strFile = DatabaseFile("TableTests");
			Assert.Equal("1|Rex|Barks at the post,2|Tom|", Scalar(strFile,
				"SELECT GROUP_CONCAT(PetID || '|' || TRIM(Name) || '|' || IFNULL(Notes, '')) FROM (SELECT * FROM Pets ORDER BY PetID)"));
			Assert.Equal(1L, Scalar(strFile, "SELECT \"notnull\" FROM pragma_table_info('Pets') WHERE name = 'PetID'"));

			oTable.AddField("Born", typeof(DateTime));
			// Adding a DateTime field makes CreateTable throw ArgumentException rather than return
			// false.
			Assert.Throws<ArgumentException>(() => oCreator.CreateTable(oTable));
			oCreator.Disconnect();
		}

		[Fact]
		public void CreateStoredProcedureReplacesSameName()
		{
			SQLServerCreator oCreator = Connected("ProcedureTests");
			Assert.True(oCreator.CreateStoredProcedure("GetTwo", "CREATE PROCEDURE GetTwo AS Return(2)"));
			// The second call with the same name must succeed and leave only the new text, so
			// GROUP_CONCAT yields a single statement.
			Assert.True(oCreator.CreateStoredProcedure("GetTwo", "CREATE PROCEDURE GetTwo AS Return(3)"));
			oCreator.Disconnect();

			Assert.Equal("CREATE PROCEDURE GetTwo AS Return(3)", Scalar(DatabaseFile("ProcedureTests"),
				"SELECT GROUP_CONCAT(text) FROM sysprocedures WHERE name = 'GetTwo'"));
		}
	}
}
