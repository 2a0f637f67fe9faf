using System;
using System.Data.OleDb;
using System.Collections;

namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for OracleCreator.
	/// </summary>
	public class OracleCreator : IDbCreator
	{
		private bool m_bConnected = false;
		private OleDbConnection m_Conn = new OleDbConnection();

		public OracleCreator()
		{
		}

		#region IDBCreator Members

		public bool SupportsStoredProcedures
		{
			// Returning false makes SampleCreator skip stored procedure creation entirely and
			// still count that step as a success.
			get { return false; }
		}

		public bool IsConnected
		{
			get { return m_bConnected; }
		}

		protected OleDbConnection Connection
		{
			get { return m_Conn; }
		}

		/// <summary>
		/// On failure the error is shown in a message box and false is returned. Only
		/// OleDbException is caught, and IsConnected stays false.
		/// </summary>
		public bool Connect(string strDataSource, string strUserId, string strPassword)
		{
			bool bSuccess = false;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.AppendFormat("Provider=MSDAORA;Data Source={0};User ID={1};Password={2}", 
				strDataSource, strUserId, strPassword);

			try
			{
				m_Conn.ConnectionString = sb.ToString();
				m_Conn.Open();
				m_bConnected = true;
				bSuccess = true;
			}
			catch(OleDbException)
			{
				System.Windows.Forms.MessageBox.Show("Could not connect to database");
			}

			return bSuccess;
		}

		public void Disconnect()
		{
			// Calling this when not connected does nothing, so it can be called more than once.
			if(m_bConnected)
			{
				m_Conn.Close();
				m_bConnected = false;
			}
		}

		public bool CreateTable(TableDefinition def)
		{
			bool bSuccess = false;
			
			string strSql = "";
			OleDbCommand oComm = null;
			
			// Drop it if it's already there
			try
			{
				// Dropping first lets a rerun rebuild the table from scratch, so every load starts
				// on an empty table.
				strSql = "DROP TABLE " + def.Name;
				oComm = new OleDbCommand(strSql, Connection);
				oComm.ExecuteNonQuery();
			}
			catch(OleDbException)
			{
				// Ignore fails - it would be an error if the table does not already exist
			}

			// Create the table
			try 
			{
				strSql = BuildTableCreateSql(def);
				oComm = new OleDbCommand(strSql, Connection);
				oComm.ExecuteNonQuery();
				bSuccess = true;
			}
			catch(OleDbException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		
			return bSuccess;
		}

		public bool LoadTable(TableDefinition def)
		{
			// A table with no rows is left empty and reported as loaded.
			if (!def.HasData)
				return true;

			// Build the "normal" parameterized SQL Insert statement, for example:
			// INSERT INTO tableName (col1, col2) VALUES (?,?)

			// Also build the parameter collection

			ArrayList aParameters = new ArrayList();
			string sqlInsert = BuildInsertStatement(def, aParameters);

			OleDbCommand insertCommand = new OleDbCommand(sqlInsert, Connection);
			
			// Create and add the insert parameters to the command
			
			foreach(OleDbParameter oParam in aParameters)
				insertCommand.Parameters.Add(oParam);
			
			// Set the value of each parameter, using the supplied row data

			insertCommand.Prepare();

			// Need to simulate an autoincrement field by setting the value manually
			int iAutoIncValue = 1;

			// Oracle gets no identity column, so auto-increment fields are numbered 1, 2, 3 in row
			// order, replacing the row's own value (-1 in the samples). The counter restarts on
			// every call, which matches the table having just been recreated. Four Classes rows
			// get ClassID 1 to 4.
			foreach(object[] row in def.DataRows)
			{
				int i = 0;
				foreach(FieldDefinition field in def.Fields)
				{		
					// row[i] pairs with the i-th field, so each row needs one entry per field in
					// field order, including a slot for the auto-increment column.
					if(!field.AutoIncrement)
						insertCommand.Parameters["@" + field.Name].Value = row[i];
					else
						insertCommand.Parameters["@" + field.Name].Value = iAutoIncValue++;
					i++;
				}
				// One round trip per row. Any OleDbException here is not caught and reaches the
				// caller.
				insertCommand.ExecuteNonQuery();
			}

			return true;
		}

		public bool CreateStoredProcedure(string strName, string strProcedure)
		{
			// Oracle doesn't support stored procedures created this way
			return false;
		}

		#endregion IDBCreator Members

		#region Support Functions

		/// <summary>
		/// Maps Int32 to INTEGER and String to CHAR(n) or LONG. Any other type throws
		/// ArgumentException, which CreateTable does not catch. Neither PrimaryKey nor
		/// AutoIncrement appears in the DDL. Example: CREATE TABLE Classroom (Classroom CHAR (10)
		/// NOT NULL ).
		/// </summary>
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
					sb.Append("INTEGER ");
				}
				else if(field.FieldType == typeof(String))
				{
					if(field.IsMaxLength)
					{
						sb.Append("LONG ");
					}
					else
					{
						sb.AppendFormat("CHAR ({0}) ", field.Length);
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

		/// <summary>
		/// Unlike the SQL Server version, this includes auto-increment fields, because LoadTable
		/// supplies their values.
		/// </summary>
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
				if(!bFirst)
				{
					sbFieldNames.Append(", ");
					sbFieldValues.Append(", ");
				}
				bFirst = false;

				sbFieldNames.Append(field.Name);
				// OLE DB binds "?" markers by position, so parameters must be added in the same
				// order as the column list. The "@" names are only used by LoadTable to find each
				// parameter.
				sbFieldValues.Append("?");

				// Oracle does not support named parameters, so use "strict" ordering

				OleDbParameter oParam = new OleDbParameter();
				oParam.ParameterName = "@" + field.Name;

				if(field.FieldType == typeof(Int32))
				{
					oParam.OleDbType = OleDbType.Integer;
				}
				else if(field.FieldType == typeof(String))
				{
					if(field.IsMaxLength)
					{
						oParam.OleDbType = OleDbType.LongVarChar;
						// The size must cover the longest text loaded. The sample description is
						// 488,895 characters.
						oParam.Size = 1000000;
					}
					else
					{
						oParam.OleDbType = OleDbType.Char;
						oParam.Size = field.Length;
					}
				}
	
				aParameters.Add(oParam);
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
