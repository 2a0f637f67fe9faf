// Stand-in for SQL Server, which can't be had here. It listens on loopback port 1433, speaks the
// part of TDS that System.Data.SqlClient sends for SQLServerCreator, and hands the work to SQLite:
// one SQLite file, <database>.db, per database in the data folder.
// Usage: mono SqlServer.exe <data folder> <user id> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>
	/// A failure that goes back to the client as a TDS ERROR token.
	/// </summary>
	class TdsError : Exception
	{
		public int Number;
		public byte Class;

		public TdsError(int iNumber, byte bClass, string strMessage) : base(strMessage)
		{
			Number = iNumber;
			Class = bClass;
		}
	}

	class Program
	{
		public static string DataFolder;
		public static string UserId;
		public static string Password;

		static void Main(string[] args)
		{
			if(args.Length != 3)
			{
				Console.Error.WriteLine("Usage: mono SqlServer.exe <data folder> <user id> <password>");
				Environment.Exit(2);
			}
			DataFolder = Path.GetFullPath(args[0]);
			UserId = args[1];
			Password = args[2];
			Directory.CreateDirectory(DataFolder);

			// localhost may resolve to either loopback address
			foreach(IPAddress oAddress in new IPAddress[]{IPAddress.Loopback, IPAddress.IPv6Loopback})
			{
				TcpListener oListener = new TcpListener(oAddress, 1433);
				oListener.Start();
				new Thread(() =>
				{
					while(true)
					{
						TcpClient oClient = oListener.AcceptTcpClient();
						new Thread(new Session(oClient).Run).Start();
					}
				}).Start();
			}
			Console.WriteLine("Listening on port 1433, data in " + DataFolder);
		}

		public static string DatabasePath(string strDatabase)
		{
			return Path.Combine(DataFolder, strDatabase + ".db");
		}
	}

	/// <summary>
	/// One client connection: the login, then SQL batches and RPC requests until it closes.
	/// </summary>
	class Session
	{
		const byte PacketPrelogin = 0x12, PacketLogin = 0x10, PacketBatch = 0x01, PacketRpc = 0x03,
			PacketReply = 0x04;
		const ushort DoneCount = 0x10, DoneError = 0x02;
		const ushort ProcExecute = 12, ProcPrepExec = 13;

		static Encoding s_Char = Encoding.GetEncoding(1252);
		// SQL_Latin1_General_CP1_CI_AS: LCID 0x409, case-insensitive, sort order 52, code page 1252
		static byte[] s_Collation = new byte[]{0x09, 0x04, 0xD0, 0x00, 0x34};

		TcpClient m_Client;
		Stream m_Stream;
		int m_iPacketSize = 4096;
		SqliteConnection m_Conn;
		Dictionary<int, string> m_Prepared = new Dictionary<int, string>();

		public Session(TcpClient oClient)
		{
			m_Client = oClient;
			m_Stream = oClient.GetStream();
		}

		public void Run()
		{
			try
			{
				byte bType;
				byte[] aMessage;
				while((aMessage = ReadMessage(out bType)) != null)
				{
					MemoryStream oReply = new MemoryStream();
					BinaryWriter oWriter = new BinaryWriter(oReply, Encoding.Unicode);
					bool bLoginFailed = false;
					try
					{
						switch(bType)
						{
							case PacketPrelogin: WritePrelogin(oWriter); break;
							case PacketLogin: Login(aMessage, oWriter); break;
							case PacketBatch: Batch(aMessage, oWriter); break;
							case PacketRpc: Rpc(aMessage, oWriter); break;
							default: throw new TdsError(50000, 16, "Unsupported TDS packet type " + bType);
						}
					}
					catch(Exception ex)
					{
						// SQLite's own failures go back under a general number
						WriteError(oWriter, (ex as TdsError) ?? new TdsError(50000, 16, ex.Message));
						WriteDone(oWriter, 0xFD, DoneError, 0);
						bLoginFailed = (bType == PacketLogin);
					}
					Send(oReply.ToArray());
					if(bLoginFailed)
						break;
				}
			}
			catch(IOException)
			{
			}
			if(m_Conn != null)
				m_Conn.Close();
			m_Client.Close();
		}

		#region Packets

		/// <summary>
		/// Joins the packets of one message up to the one marked end of message; null once the
		/// client has closed.
		/// </summary>
		byte[] ReadMessage(out byte bType)
		{
			MemoryStream oMessage = new MemoryStream();
			byte[] aHeader = new byte[8];
			bType = 0;
			do
			{
				if(!ReadFully(aHeader))
					return null;
				bType = aHeader[0];
				byte[] aBody = new byte[((aHeader[2] << 8) | aHeader[3]) - 8];
				if(!ReadFully(aBody))
					return null;
				oMessage.Write(aBody, 0, aBody.Length);
			}
			while((aHeader[1] & 0x01) == 0);
			return oMessage.ToArray();
		}

		bool ReadFully(byte[] aBuffer)
		{
			int iRead = 0;
			while(iRead < aBuffer.Length)
			{
				int iCount = m_Stream.Read(aBuffer, iRead, aBuffer.Length - iRead);
				if(iCount == 0)
					return false;
				iRead += iCount;
			}
			return true;
		}

		void Send(byte[] aBody)
		{
			int iOffset = 0;
			byte bPacket = 1;
			do
			{
				int iCount = Math.Min(aBody.Length - iOffset, m_iPacketSize - 8);
				bool bLast = (iOffset + iCount == aBody.Length);
				byte[] aPacket = new byte[iCount + 8];
				aPacket[0] = PacketReply;
				aPacket[1] = (byte)(bLast ? 0x01 : 0x00);
				aPacket[2] = (byte)(aPacket.Length >> 8);
				aPacket[3] = (byte)aPacket.Length;
				aPacket[6] = bPacket++;
				Array.Copy(aBody, iOffset, aPacket, 8, iCount);
				m_Stream.Write(aPacket, 0, aPacket.Length);
				iOffset += iCount;
			}
			while(iOffset < aBody.Length);
		}

		#endregion

		#region Login

		/// <summary>
		/// Version 11.0 and no encryption, so the login follows in the clear.
		/// </summary>
		void WritePrelogin(BinaryWriter oWriter)
		{
			oWriter.Write(new byte[]{0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF,
				11, 0, 0, 0, 0, 0, 0x02});
		}

		/// <summary>
		/// Reads LOGIN7: checks the user id and password, and opens the database, master when
		/// none is named.
		/// </summary>
		void Login(byte[] aLogin, BinaryWriter oWriter)
		{
			m_iPacketSize = BitConverter.ToInt32(aLogin, 8);
			string strUserId = LoginField(aLogin, 40);
			byte[] aPassword = Encoding.Unicode.GetBytes(LoginField(aLogin, 44));
			// The password's bytes come with their nibbles swapped and XORed with 0xA5
			for(int i = 0; i < aPassword.Length; i++)
			{
				int iByte = aPassword[i] ^ 0xA5;
				aPassword[i] = (byte)((iByte << 4) | (iByte >> 4));
			}
			if(strUserId != Program.UserId || Encoding.Unicode.GetString(aPassword) != Program.Password)
				throw new TdsError(18456, 14, "Login failed for user '" + strUserId + "'.");

			string strDatabase = LoginField(aLogin, 68);
			if(strDatabase == "")
				strDatabase = "master";
			else if(!File.Exists(Program.DatabasePath(strDatabase)))
				throw new TdsError(4060, 11, "Cannot open database \"" + strDatabase
					+ "\" requested by the login. The login failed.");
			m_Conn = new SqliteConnection("Data Source=" + Program.DatabasePath(strDatabase));
			m_Conn.Open();

			WriteEnvChange(oWriter, 1, strDatabase, "master");
			oWriter.Write((byte)0xE3);
			oWriter.Write((ushort)8);
			oWriter.Write((byte)7);
			oWriter.Write((byte)s_Collation.Length);
			oWriter.Write(s_Collation);
			oWriter.Write((byte)0);
			WriteEnvChange(oWriter, 4, m_iPacketSize.ToString(), "4096");

			string strServer = "SQL Server stand-in";
			oWriter.Write((byte)0xAD);
			oWriter.Write((ushort)(10 + strServer.Length * 2));
			oWriter.Write(new byte[]{1, 0x74, 0x00, 0x00, 0x04});
			WriteBVarChar(oWriter, strServer);
			oWriter.Write(new byte[]{11, 0, 0, 0});
			WriteDone(oWriter, 0xFD, 0, 0);
		}

		static string LoginField(byte[] aLogin, int iPos)
		{
			return Encoding.Unicode.GetString(aLogin, BitConverter.ToUInt16(aLogin, iPos),
				BitConverter.ToUInt16(aLogin, iPos + 2) * 2);
		}

		#endregion

		#region Requests

		/// <summary>
		/// A SQL batch: its text follows the ALL_HEADERS block, whose first four bytes give its
		/// length.
		/// </summary>
		void Batch(byte[] aBatch, BinaryWriter oWriter)
		{
			int iHeaders = BitConverter.ToInt32(aBatch, 0);
			string strSql = Encoding.Unicode.GetString(aBatch, iHeaders, aBatch.Length - iHeaders);
			int iRows = Execute(strSql, new List<SqliteParameter>());
			WriteDone(oWriter, 0xFD, DoneCount, iRows);
		}

		/// <summary>
		/// sp_prepexec keeps the statement under a new handle, handed back in the output
		/// parameter, and runs it; sp_execute runs a kept statement again.
		/// </summary>
		void Rpc(byte[] aRpc, BinaryWriter oWriter)
		{
			BinaryReader oReader = new BinaryReader(new MemoryStream(aRpc), Encoding.Unicode);
			oReader.BaseStream.Position = BitConverter.ToInt32(aRpc, 0);
			ushort iNameLength = oReader.ReadUInt16();
			ushort iProc = (iNameLength == 0xFFFF) ? oReader.ReadUInt16() : (ushort)0;
			if(iProc != ProcExecute && iProc != ProcPrepExec)
				throw new TdsError(2812, 16, "Could not find stored procedure.");
			oReader.ReadUInt16();

			List<SqliteParameter> aParameters = new List<SqliteParameter>();
			while(oReader.BaseStream.Position < aRpc.Length)
			{
				string strName = ReadBVarChar(oReader);
				oReader.ReadByte();
				aParameters.Add(new SqliteParameter(strName, ReadValue(oReader)));
			}

			int iHandle;
			string strSql;
			if(iProc == ProcPrepExec)
			{
				// @handle OUTPUT, @params, @stmt, then the statement's own parameters
				strSql = (string)aParameters[2].Value;
				aParameters.RemoveRange(0, 3);
				iHandle = m_Prepared.Count + 1;
				m_Prepared[iHandle] = strSql;
			}
			else
			{
				iHandle = (int)aParameters[0].Value;
				aParameters.RemoveAt(0);
				if(!m_Prepared.TryGetValue(iHandle, out strSql))
					throw new TdsError(8179, 16, "Could not find prepared statement with handle " + iHandle + ".");
			}
			int iRows = Execute(strSql, aParameters);

			if(iProc == ProcPrepExec)
			{
				// RETURNVALUE: ordinal, name, output status, user type, flags, int, value
				oWriter.Write((byte)0xAC);
				oWriter.Write((ushort)0);
				WriteBVarChar(oWriter, "@handle");
				oWriter.Write((byte)0x01);
				oWriter.Write((uint)0);
				oWriter.Write((ushort)0x0001);
				oWriter.Write(new byte[]{0x26, 4, 4});
				oWriter.Write(iHandle);
			}
			WriteDone(oWriter, 0xFE, DoneCount, iRows);
		}

		/// <summary>
		/// Reads a parameter's TYPE_INFO and value, of the types SqlClient sends here: int,
		/// nvarchar, char and text.
		/// </summary>
		static object ReadValue(BinaryReader oReader)
		{
			byte bType = oReader.ReadByte();
			switch(bType)
			{
				case 0x26:
				{
					oReader.ReadByte();
					return (oReader.ReadByte() == 0) ? (object)DBNull.Value : (object)oReader.ReadInt32();
				}
				case 0xE7: case 0xAF:
				{
					oReader.ReadBytes(2 + s_Collation.Length);
					ushort iLength = oReader.ReadUInt16();
					if(iLength == 0xFFFF)
						return DBNull.Value;
					return ((bType == 0xE7) ? Encoding.Unicode : s_Char).GetString(oReader.ReadBytes(iLength));
				}
				case 0x23:
				{
					oReader.ReadBytes(4 + s_Collation.Length);
					int iLength = oReader.ReadInt32();
					return (iLength == -1) ? (object)DBNull.Value : s_Char.GetString(oReader.ReadBytes(iLength));
				}
			}
			throw new TdsError(50000, 16, "Unsupported parameter type " + bType);
		}

		#endregion

		#region Statements

		/// <summary>
		/// CREATE DATABASE makes a file, CREATE and DROP PROCEDURE keep procedures in the
		/// sysprocedures table, CREATE TABLE turns IDENTITY (1,1) into SQLite's autoincrement key
		/// and the rest runs in SQLite as it is. Returns the rows changed.
		/// </summary>
		int Execute(string strSql, List<SqliteParameter> aParameters)
		{
			Match oMatch = Regex.Match(strSql, @"^\s*CREATE\s+DATABASE\s+\[((?:[^\]]|\]\])*)\]\s*$", RegexOptions.IgnoreCase);
			if(oMatch.Success)
			{
				string strDatabase = oMatch.Groups[1].Value.Replace("]]", "]");
				string strPath = Program.DatabasePath(strDatabase);
				lock(typeof(Program))
				{
					if(File.Exists(strPath))
						throw new TdsError(1801, 16, "Database '" + strDatabase + "' already exists. Choose a different database name.");
					SqliteConnection.CreateFile(strPath);
				}
				return 0;
			}

			oMatch = Regex.Match(strSql, @"^\s*(CREATE|DROP)\s+PROC(EDURE)?\s+([^\s(]+)", RegexOptions.IgnoreCase);
			if(oMatch.Success)
			{
				string strName = oMatch.Groups[3].Value;
				Run("CREATE TABLE IF NOT EXISTS sysprocedures (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT NOT NULL)", aParameters);
				aParameters.Add(new SqliteParameter("@name", strName));
				aParameters.Add(new SqliteParameter("@text", strSql));
				if(oMatch.Groups[1].Value.ToUpper() == "CREATE")
					return Run("INSERT INTO sysprocedures (name, text) VALUES (@name, @text)", aParameters);
				if(Run("DELETE FROM sysprocedures WHERE name = @name", aParameters) == 0)
					throw new TdsError(3701, 11, "Cannot drop the procedure '" + strName + "', because it does not exist or you do not have permission.");
				return 0;
			}

			strSql = Regex.Replace(strSql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
			oMatch = Regex.Match(strSql, @"^\s*DROP\s+TABLE\s+(\S+)", RegexOptions.IgnoreCase);
			try
			{
				return Run(strSql, aParameters);
			}
			catch(SqliteException ex) when (oMatch.Success && ex.Message.Contains("no such table"))
			{
				throw new TdsError(3701, 11, "Cannot drop the table '" + oMatch.Groups[1].Value + "', because it does not exist or you do not have permission.");
			}
		}

		int Run(string strSql, List<SqliteParameter> aParameters)
		{
			SqliteCommand oComm = new SqliteCommand(strSql, m_Conn);
			foreach(SqliteParameter oParam in aParameters)
				oComm.Parameters.Add(oParam);
			return Math.Max(oComm.ExecuteNonQuery(), 0);
		}

		#endregion

		#region Tokens

		static void WriteBVarChar(BinaryWriter oWriter, string strValue)
		{
			oWriter.Write((byte)strValue.Length);
			oWriter.Write(Encoding.Unicode.GetBytes(strValue));
		}

		static string ReadBVarChar(BinaryReader oReader)
		{
			return Encoding.Unicode.GetString(oReader.ReadBytes(oReader.ReadByte() * 2));
		}

		static void WriteEnvChange(BinaryWriter oWriter, byte bType, string strNew, string strOld)
		{
			oWriter.Write((byte)0xE3);
			oWriter.Write((ushort)(3 + (strNew.Length + strOld.Length) * 2));
			oWriter.Write(bType);
			WriteBVarChar(oWriter, strNew);
			WriteBVarChar(oWriter, strOld);
		}

		static void WriteError(BinaryWriter oWriter, TdsError ex)
		{
			string strServer = Environment.MachineName;
			oWriter.Write((byte)0xAA);
			oWriter.Write((ushort)(4 + 1 + 1 + 2 + ex.Message.Length * 2 + 1 + strServer.Length * 2 + 1 + 4));
			oWriter.Write(ex.Number);
			oWriter.Write((byte)1);
			oWriter.Write(ex.Class);
			oWriter.Write((ushort)ex.Message.Length);
			oWriter.Write(Encoding.Unicode.GetBytes(ex.Message));
			WriteBVarChar(oWriter, strServer);
			WriteBVarChar(oWriter, "");
			oWriter.Write(1);
		}

		static void WriteDone(BinaryWriter oWriter, byte bToken, ushort iStatus, long iRows)
		{
			oWriter.Write(bToken);
			oWriter.Write(iStatus);
			oWriter.Write((ushort)0);
			oWriter.Write(iRows);
		}

		#endregion
	}
}
