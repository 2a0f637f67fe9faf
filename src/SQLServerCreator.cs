using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for SQLServerCreator.
	/// </summary>
	public class SQLServerCreator : IDbCreator
	{
		private bool m_bConnected = false;
		private SqlConnection m_Conn = new SqlConnection();

		public SQLServerCreator()
		{
		}

		#region IDBCreator Members

		public bool SupportsStoredProcedures
		{
			get { return true; }
		}

		public bool IsConnected
		{
			get { return m_bConnected; }
		}

		protected SqlConnection Connection
		{
			get { return m_Conn; }
		}

		/// <summary>
		/// Always targets localhost. The named database must already exist, so CreateDatabase runs
		/// first.
		/// </summary>
		public bool Connect(string strDatabaseName, string strUserId, string strPassword)
		{
			bool bSuccess = false;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("Server=localhost;Initial Catalog = {0};UID={1};PWD={2}", 
				strDatabaseName, strUserId, strPassword);

			try
			{
				m_Conn.ConnectionString = sb.ToString();
				m_Conn.Open();
				m_bConnected = true;
				bSuccess = true;
			}
			catch(SqlException)
			{
				System.Windows.Forms.MessageBox.Show("Could not connect to database");
			}

			return bSuccess;
		}

		public void Disconnect()
		{
			if(m_bConnected)
			{
				m_Conn.Close();
				m_bConnected = false;
			}
		}

		/// <summary>
		/// Not part of IDbCreator. It uses its own connection without a catalog, so it works before
		/// Connect and leaves the main connection untouched.
		/// </summary>
		public bool CreateDatabase(string strDatabaseName, string strUserId, string strPassword)
		{
			bool bSuccess = false;

			// We have to connect to the master db to create the new database

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("Server=localhost;UID={0};PWD={1}", 
				strUserId, strPassword);

			SqlConnection oConn = new SqlConnection(sb.ToString());
			try
			{
				oConn.Open();

				sb = new System.Text.StringBuilder();
				// Bracket-quoting with "]" doubled keeps the whole name one identifier. Null
				// becomes an empty name.
				sb.AppendFormat("CREATE DATABASE [{0}]", (strDatabaseName ?? "").Replace("]", "]]"));
				SqlCommand oComm = new SqlCommand(sb.ToString(), oConn);
				oComm.ExecuteNonQuery();
				bSuccess = true;
			}
			catch(SqlException ex)
			{
				// Login failure
				if(ex.Number == 18456)
					System.Windows.Forms.MessageBox.Show(
						"Could not connect to SQL Server with UserID " + 
						strUserId + " and provided password.");
				// Database already exists
				else if(ex.Number == 1801)
					bSuccess = true;
				else
					System.Windows.Forms.MessageBox.Show("Error creating database: (" + 
						ex.Number.ToString() + ")\r\n" + ex.ToString());
			}
			finally
			{
				// Runs even when Open failed. Close on an unopened connection does not throw.
				oConn.Close();
			}

			return bSuccess;
		}

		public bool CreateTable(TableDefinition def)
		{
			bool bSuccess = false;
			
			string strSql = "";
			SqlCommand oComm = null;
			
			// Drop it if it's already there
			
			try
			{
				// Dropping first lets a rerun rebuild the table. The error raised when it does not
				// exist is ignored below.
				strSql = "DROP TABLE " + def.Name;
				oComm = new SqlCommand(strSql, Connection);
				oComm.ExecuteNonQuery();
			}
			catch(SqlException)
			{
				// Ignore fails - it would be an error if the table does not already exist
			}

			// Create the table
			 
			try 
			{
				strSql = BuildTableCreateSql(def);
				oComm = new SqlCommand(strSql, Connection);
				oComm.ExecuteNonQuery();
				bSuccess = true;
			}
			catch(SqlException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		
			return bSuccess;
		}

		public bool LoadTable(TableDefinition def)
		{
			if (!def.HasData)
				return true;

			// Build the parameterized SQL Insert statement, for example:
			// INSERT INTO tableName (col1, col2) VALUES (@col1,@col2)

			// Also build the parameter collection

			ArrayList aParameters = new ArrayList();
			string sqlInsert = BuildInsertStatement(def, aParameters);

			SqlCommand insertCommand = new SqlCommand(sqlInsert, Connection);
			
			// Create and add the insert parameters to the command
			
			foreach(SqlParameter oParam in aParameters)
				insertCommand.Parameters.Add(oParam);
			
			// SqlCommand.Prepare needs explicit types, and sizes for variable-length types, which
			// BuildInsertStatement sets.
			insertCommand.Prepare();

			// Set the value of each parameter, using the supplied row data

			foreach(object[] row in def.DataRows)
			{
				int i = 0;
				foreach(FieldDefinition field in def.Fields)
				{		
					// Auto-increment fields have no parameter, but i still advances so row[i]
					// stays aligned with field positions.
					if(!field.AutoIncrement)
						insertCommand.Parameters["@" + field.Name].Value = row[i];
					i++;
				}
				insertCommand.ExecuteNonQuery();
			}

			// Always true. Insert errors surface as SqlException to the caller.
			return true;
		}

		public bool CreateStoredProcedure(string strName, string strProcedure)
		{
			bool bSuccess = false;
			
			SqlCommand oComm = null;
			
			// Drop it if it's already there
			
			try
			{
				// Dropping first makes the CREATE below repeatable on reruns.
				string strSql = "DROP PROCEDURE " + strName;
				oComm = new SqlCommand(strSql, Connection);
				oComm.ExecuteNonQuery();
			}
			catch(SqlException)
			{
				// Ignore fails - it would be an error if the proc does not already exist
			}

			// Create the procedure
			 
			try 
			{
				oComm = new SqlCommand(strProcedure, Connection);
				oComm.ExecuteNonQuery();
				bSuccess = true;
			}
			catch(SqlException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		
			return bSuccess;
		}

		#endregion IDBCreator Members

		#region Support Functions

		protected string BuildTableCreateSql(TableDefinition def)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("CREATE TABLE {0} (", def.Name);

			bool bFirst = true;
			foreach(FieldDefinition field in def.Fields)
			{
				if(!bFirst)
					sb.Append(", ");
				bFirst = false;

				sb.Append(field.Name);
				sb.Append(" ");

				if (field.FieldType == typeof(Int32))
				{
					sb.Append("int ");
					// Seed 1, step 1, so a freshly created table numbers rows 1, 2, 3, which the
					// sample TeacherID values rely on.
					if(field.AutoIncrement)
						sb.Append("IDENTITY (1,1) ");
				}
				else if(field.FieldType == typeof(String))
				{
					if(field.IsMaxLength)
					{
						sb.Append("text ");
					}
					else
					{
						sb.AppendFormat("char ({0}) ", field.Length);
					}
				}
				else
				{
					throw new ArgumentException("Attempted to add a field with an unsupported data type");
				}

				sb.Append(field.AllowNull ? "NULL " : "NOT NULL ");
			}
		
			sb.Append(")");

			return sb.ToString();
		}

		protected string BuildInsertStatement(TableDefinition def, ArrayList aParameters)
		{
			System.Text.StringBuilder sbInsert = new System.Text.StringBuilder();
			System.Text.StringBuilder sbFieldNames = new System.Text.StringBuilder();
			System.Text.StringBuilder sbFieldValues = new System.Text.StringBuilder();

			// Build the SQL for the insert statement and create the parameters which
			// wil be assigned values later by the client

			bool bFirst = true;
			foreach(FieldDefinition field in def.Fields)
			{
				// Identity columns are left out of the insert, since SQL Server rejects explicit
				// values for them unless IDENTITY_INSERT is on.
				if(!field.AutoIncrement)
				{
					if(!bFirst)
					{
						sbFieldNames.Append(", ");
						sbFieldValues.Append(", ");
					}
					bFirst = false;

					sbFieldNames.Append(field.Name);
					// Named parameters bind by name, so order does not matter here, unlike the
					// Oracle version.
					sbFieldValues.AppendFormat("@{0}", field.Name);

					SqlParameter oParam = new SqlParameter();
					oParam.ParameterName = "@" + field.Name;

					if(field.FieldType == typeof(Int32))
					{
						oParam.SqlDbType = SqlDbType.Int;
					}
					else if(field.FieldType == typeof(String))
					{
						if(field.IsMaxLength)
						{
							oParam.SqlDbType = SqlDbType.Text;
							oParam.Size = 1000000;
						}
						else
						{
							oParam.SqlDbType = SqlDbType.Char;
							oParam.Size = field.Length;
						}
					}
				
					aParameters.Add(oParam);
				}
			}

			// Construct the complete insert statement

			sbInsert.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})",
				def.Name, 
				sbFieldNames.ToString(), 
				sbFieldValues.ToString());

			return sbInsert.ToString();
		}

		#endregion Support Functions
	}
}
