/*
 * Builds a fixed sample schema through whichever IDbCreator it is given: four tables with rows,
 * then six stored procedures where the creator supports them. The creator must already be
 * connected, and ConfirmCreator checks this before any work starts. Each table goes through
 * CreateAndLoadTable, which creates the table and then loads it. Every step reports its name to
 * the optional ProgressDialog through Status. Failures do not stop the run; each step's result is
 * folded into a single success flag.
 */
using System;
using System.Data.OleDb;

namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for SampleCreator.
	/// </summary>
	public class SampleCreator
	{
		ProgressDialog			m_ProgressDialog = null;
		IDbCreator			m_DbCreator = null;
		
		public SampleCreator()
		{
		}

		public SampleCreator(ProgressDialog pd, IDbCreator creator)
		{
			m_ProgressDialog = pd;
			m_DbCreator = creator;
		}

		#region Properties

		/// <summary>
		/// Write-only; it does nothing when no dialog was supplied, so a SampleCreator with only a
		/// creator still runs.
		/// </summary>
		protected string Status
		{
			set
			{ 
				if (m_ProgressDialog != null)
				{
					m_ProgressDialog.StatusText = value;
				}
			}
		}

		protected IDbCreator Creator
		{
			get {return m_DbCreator;}
		}

		#endregion

		#region Creation Logic

		/// <summary>
		/// Tables are built before procedures, because the procedures select from and insert into
		/// Classes and Teachers; the procedures are still attempted when a table step has failed.
		/// </summary>
		public bool CreateSamples()
		{
			bool bSuccess = true;

			ConfirmCreator();

			// Create all the tables

			bSuccess = CreateAndLoadTables();
			if(CreateStoredProcedures() == false)
				bSuccess = false;
		
			return bSuccess;
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// Throws ArgumentException for a null or unconnected creator, such as the one left by the
		/// parameterless constructor, so CreateSamples never reaches the database in either case.
		/// </summary>
		protected void ConfirmCreator()
		{
			// This implementation requires a connected creator

			if(m_DbCreator == null)
				throw new ArgumentException("SampleCreator requires an IDBCreator");

			if(m_DbCreator.IsConnected == false)
				throw new ArgumentException("The IDBCreator provided to SampleCreator must be connected");
		}

		protected bool CreateAndLoadTables()
		{
			bool bSuccess = true;

			// Create and load the Classes table

			TableDefinition tableClasses = new TableDefinition("Classes");
			// The arguments after the type are length, primary key, auto-increment and allow-null;
			// the creators do not use length for Int32 columns.
			tableClasses.AddField("ClassID", typeof(Int32), 0, true, true, false);
			tableClasses.AddField("TeacherID", typeof(Int32), 0, false, false, false);
			// The three-argument AddField leaves the column nullable and not a key.
			tableClasses.AddField("ClassName", typeof(String), 30);
			tableClasses.AddField("Period", typeof(Int32));
			// Values line up by position with the fields. The ClassID value is never bound: SQL
			// Server omits auto-increment columns from the INSERT, and the Oracle creator binds a
			// counter starting at 1.
			tableClasses.AddDataRow(new object[]{-1, 2, "Basket-weaving", 1});
			tableClasses.AddDataRow(new object[]{-1, 3, "Phsyics", 2});
			tableClasses.AddDataRow(new object[]{-1, 2, "Chemistry", 3});
			tableClasses.AddDataRow(new object[]{-1, 3, "Geometry", 4});
			if(CreateAndLoadTable(tableClasses) == false)
				bSuccess = false;

			// Create and load the Classroom table

			TableDefinition tableClassroom = new TableDefinition("Classroom");
			tableClassroom.AddField("Classroom", typeof(String), 10, false, false, false);
			tableClassroom.AddDataRow(new object[]{"A1"});
			tableClassroom.AddDataRow(new object[]{"B2"});
			tableClassroom.AddDataRow(new object[]{"C3"});
			if(CreateAndLoadTable(tableClassroom) == false)
				bSuccess = false;

			// Create and load the Large Data Test table w/text field

			TableDefinition tableBigData = new TableDefinition("LargeDataTest");
			tableBigData.AddField("ID", typeof(Int32), 0, true, true, false);
			tableBigData.AddField("Name", typeof(String), 30);
			tableBigData.AddField("Phone", typeof(String), 30);
			// MaxLength makes this an unbounded text column: text on SQL Server and LONG on
			// Oracle.
			tableBigData.AddField("Description", typeof(String), FieldDefinition.MaxLength);
			string strBigString = BuildLargeTextString();
			tableBigData.AddDataRow(new object[]{-1,"Jordan", "(555) 010-0100", strBigString});
			if(CreateAndLoadTable(tableBigData) == false)
				bSuccess = false;

			// Create and load the Teachers table

			TableDefinition tableTeachers = new TableDefinition("Teachers");
			tableTeachers.AddField("TeacherID", typeof(Int32), 0, true, true, false);
			tableTeachers.AddField("TeacherName", typeof(String), 30);
			tableTeachers.AddField("Classroom", typeof(String), 10);
			tableTeachers.AddField("Subject", typeof(String), 20);
			tableTeachers.AddDataRow(new object[]{-1, "Mr. Adams", "A1", "Math"});
			tableTeachers.AddDataRow(new object[]{-1, "Ms. Baker", "B2", "English"});
			tableTeachers.AddDataRow(new object[]{-1, "Mr. Carter", "C3", "Physics"});
			if(CreateAndLoadTable(tableTeachers) == false)
				bSuccess = false;

			return bSuccess;
		}

		/// <summary>
		/// Returns true when the creator lacks stored procedure support, so skipping them counts as
		/// success.
		/// </summary>
		protected bool CreateStoredProcedures()
		{
			// Ask creator if the client even supports SP's
			if(!Creator.SupportsStoredProcedures)
				return true;

			bool bSuccess = true;

			// Create/reset the stored procedures

			if(CreateStoredProcedure("GetANumber",
				"CREATE PROCEDURE GetANumber AS Return(42)") == false)
				bSuccess = false;

			// The procedure runs two SELECT statements, so callers get two result sets.
			if(CreateStoredProcedure("GetClassesAndTeachers",
				"CREATE PROCEDURE GetClassesAndTeachers AS "
				+ "SELECT ClassID,TeacherID,ClassName,Period FROM Classes\r\n"
				+ "SELECT TeacherID,TeacherName,ClassRoom FROM Teachers") == false)
				bSuccess = false;

			if(CreateStoredProcedure("GetDataOut",
				"CREATE PROCEDURE GetDataOut(@OutputString varchar(30) Output,@OutputNumber int Output) AS \r\n"
				+ "Set @OutputString = 'Hello'\r\n"
				+ "Set @OutputNumber = 37") == false)
				bSuccess = false;

			if(CreateStoredProcedure("GetTeacher",
				"CREATE PROCEDURE GetTeacher(@SomeTeacherName varchar(30)) AS "
				+ "SELECT TeacherName,Classroom,Subject FROM Teachers WHERE "
				+ "TeacherName=@SomeTeacherName") == false)
				bSuccess = false;

			// Each call inserts two Classes rows, the second with Period multiplied by 10.
			if(CreateStoredProcedure("InsertClasses", 
				"CREATE PROCEDURE InsertClasses"
				+ "(@TeacherID int,"
				+ "@ClassName char(30)," 
				+ "@Period int) AS \r\n"
				+ "INSERT INTO Classes(TeacherID,ClassName,Period) Values (@TeacherID,@ClassName,@Period)\r\n"
				+ "INSERT INTO Classes(TeacherID,ClassName,Period) Values (@TeacherID,@ClassName,@Period * 10)")==false)
				bSuccess = false;

			// Reading @@Identity after the INSERT hands the new TeacherID back through the output
			// parameter.
			if(CreateStoredProcedure("InsertTeacher",
				"CREATE PROCEDURE InsertTeacher(@TeacherName varchar(30),@Classroom varchar(10),@Subject varchar(20),@TeacherID int OUT) AS "
				+ "INSERT INTO Teachers (TeacherName,Classroom,Subject) "
				+ "VALUES (@TeacherName,@Classroom,@Subject)\r\n"
				+ "SET @TeacherID = @@Identity") == false)
				bSuccess = false;

			return bSuccess;
		}

		/// <summary>
		/// Loading is skipped when creation fails, and the returned flag comes from whichever step
		/// ran last.
		/// </summary>
		protected bool CreateAndLoadTable(TableDefinition td)
		{
			Status = "Creating table " + td.Name;
			
			// Create the table
			
			bool bSuccess = Creator.CreateTable(td);
			
			if(bSuccess)
			{
				Status = "Loading data into table " + td.Name;
				
				// Load the table
		
				bSuccess = Creator.LoadTable(td);
			}
		
			return bSuccess;
		}

		protected bool CreateStoredProcedure(string strName, string strCreateCommand)
		{
			Status = "Creating stored procedure " + strName;

			return Creator.CreateStoredProcedure(strName, strCreateCommand);
		}

		/// Create a really long string for testing purposes
		
		protected string BuildLargeTextString()
		{
			System.Text.StringBuilder sbText = new System.Text.StringBuilder();

			// Appends 1 through 100000 with no separator: 9 + 180 + 2,700 + 36,000 + 450,000 + 6 =
			// 488,895 characters, within the 1,000,000 parameter size the creators give unbounded
			// strings.
			for(int i = 1; i <= 100000; i++)
				sbText.Append(i.ToString());

			return sbText.ToString();
		}

		#endregion Support Methods
	}
}
