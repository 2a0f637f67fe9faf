// Stand-in for System.Data.OleDb, which Mono does not implement and for which no OLE DB provider
// or Oracle server can be had here. It holds only the members OracleCreator calls and hands the
// work to SQLite: the connection string's Data Source names the SQLite database file.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Integer,
		Char,
		LongVarChar
	}

	public class OleDbException : DbException
	{
		internal OleDbException(Exception ex) : base(ex.Message, ex)
		{
		}
	}

	public class OleDbConnection
	{
		private string m_strConnectionString = "";
		private SqliteConnection m_Conn = null;

		public string ConnectionString
		{
			get { return m_strConnectionString; }
			set { m_strConnectionString = value; }
		}

		internal SqliteConnection SqliteConnection
		{
			get { return m_Conn; }
		}

		/// <summary>
		/// Opens the SQLite file named by Data Source. Provider, User ID and Password are not used.
		/// </summary>
		public void Open()
		{
			DbConnectionStringBuilder sbConn = new DbConnectionStringBuilder();
			sbConn.ConnectionString = m_strConnectionString;
			object oDataSource;
			sbConn.TryGetValue("Data Source", out oDataSource);
			try
			{
				m_Conn = new SqliteConnection("Data Source=" + oDataSource);
				m_Conn.Open();
			}
			catch(SqliteException ex)
			{
				m_Conn = null;
				throw new OleDbException(ex);
			}
		}

		public void Close()
		{
			if(m_Conn != null)
				m_Conn.Close();
			m_Conn = null;
		}
	}

	public class OleDbParameter
	{
		private string m_strName = "";
		private OleDbType m_Type = OleDbType.Char;
		private int m_iSize = 0;
		private object m_Value = null;

		public string ParameterName
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public OleDbType OleDbType
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public int Size
		{
			get { return m_iSize; }
			set { m_iSize = value; }
		}

		public object Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}

	public class OleDbParameterCollection : IEnumerable
	{
		private ArrayList m_aParameters = new ArrayList();

		public OleDbParameter this[string strName]
		{
			get
			{
				foreach(OleDbParameter oParam in m_aParameters)
					if(oParam.ParameterName == strName)
						return oParam;
				throw new IndexOutOfRangeException("No parameter named " + strName);
			}
		}

		public OleDbParameter Add(OleDbParameter oParam)
		{
			m_aParameters.Add(oParam);
			return oParam;
		}

		public IEnumerator GetEnumerator()
		{
			return m_aParameters.GetEnumerator();
		}
	}

	public class OleDbCommand
	{
		private string m_strCommandText;
		private OleDbConnection m_Conn;
		private OleDbParameterCollection m_Parameters = new OleDbParameterCollection();

		public OleDbCommand(string strCommandText, OleDbConnection oConn)
		{
			m_strCommandText = strCommandText;
			m_Conn = oConn;
		}

		public OleDbParameterCollection Parameters
		{
			get { return m_Parameters; }
		}

		/// <summary>
		/// SQLite prepares each statement as it runs, so there is nothing to do ahead of time.
		/// </summary>
		public void Prepare()
		{
		}

		/// <summary>
		/// Binds the parameters to the "?" markers in the order they were added. Oracle's LONG is
		/// text, so a created column of that type gets SQLite's TEXT, not numeric, affinity.
		/// </summary>
		public int ExecuteNonQuery()
		{
			string strSql = m_strCommandText;
			if(Regex.IsMatch(strSql, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
				strSql = Regex.Replace(strSql, @"\bLONG\b", "TEXT", RegexOptions.IgnoreCase);
			try
			{
				SqliteCommand oComm = new SqliteCommand(strSql, m_Conn.SqliteConnection);
				foreach(OleDbParameter oParam in m_Parameters)
				{
					SqliteParameter oSqliteParam = new SqliteParameter(
						oParam.OleDbType == OleDbType.Integer ? DbType.Int32 : DbType.String);
					oSqliteParam.Value = oParam.Value;
					oComm.Parameters.Add(oSqliteParam);
				}
				return oComm.ExecuteNonQuery();
			}
			catch(SqliteException ex)
			{
				throw new OleDbException(ex);
			}
		}
	}
}
