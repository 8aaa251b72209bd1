/*
 * Wraps ADO.NET access for five database kinds behind one class. The constructor reads the
 * database type and login for an application section from Config.xml in the Windows directory,
 * then builds and opens a provider-specific connection. Each Exec and Get method builds command
 * text from the current CmdType, runs it, and returns or converts the result. The text is either
 * plain SQL, an "execute" call, or a "select" of a function, with any values pasted into the text.
 * Outside a transaction these methods share mConn, reopening it when it is closed and closing it
 * afterwards. After BeginTrans or BeginDistributedTrans they all reuse one command on a second
 * connection until a commit or rollback clears m_InTrans.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb ;
using System.Data.Odbc;
using System.IO;
using System.Security;
using System.Data.OracleClient;

namespace DralaRen
{

	#region CDAL
	/// <summary>
	/// The value comes from the DBTYPE config key through a case-insensitive parse. It picks the
	/// connection class, the adapter class and the connection-string format. ACCESS and OLEDB both
	/// map to the OleDb classes.
	/// </summary>
	public enum DBType
	{
		MSSQL,// Microsoft SQL Server
		ORACLE,// Oracle
		OLEDB,// OLE DB Provider
		ODBC,// ODBC
		ACCESS// Microsoft Access
	}

	/// <summary>
	/// Decides how ExecNonQuery, ExecReader, ExecScalar and GetDataSet turn their first argument
	/// into command text. The constructor starts it at SQL, and it keeps its value until the
	/// CmdType property is set again.
	/// </summary>
	public enum CmdType
	{
		SP,
		Function,
		SQL
	}

	public enum DateFormat
	{
		Date,// 20071115
		Time,// 121203/120000
		DateTime,// 20071115121203/20071115120000
		Time2,// 12:12:03/12:00:00
		DateTime2// 2007-11-15 12:12:03/2007-11-15 12:00:00
	}

	/// <summary>
	/// All state lives in instance fields that every call reads and changes without locking. One
	/// instance therefore holds one main connection and at most one transaction connection at a
	/// time.
	/// </summary>
	public sealed class CDAL
	{
		/// <summary>
		/// BeginTrans or BeginDistributedTrans creates this on mTransConn. While m_InTrans is true,
		/// every Exec/Get call overwrites its CommandText and runs through it, so all statements
		/// join the same transaction.
		/// </summary>
		private IDbCommand mTransCommand ;
		/// <summary>
		/// Opened in the constructor. Non-transaction calls reopen it when it is Closed and close
		/// it when done, except ExecReader, which leaves closing to the returned reader.
		/// </summary>
		private IDbConnection mConn;
		private IDbConnection mTransConn ;
		private string m_AppName;
		private DBType m_DBType = DBType.MSSQL;
		/// <summary>
		/// Decides which connection and command the Exec methods and the Connection property use.
		/// </summary>
		private bool m_InTrans = false;
		/// <summary>
		/// ConnToDB sets this before opening, so it holds the last string built, with the decrypted
		/// password included, even when Open failed.
		/// </summary>
		private string m_ConnString;
		private CmdType m_CmdType;
		#region 建構式
		//建構式
		public CDAL(params string[] psAppName)
		{
			// 讀取組態檔取得資料庫類型
			// 初始化連接
			// DBType 在組態檔中設置為:MSSQL,ORACLE,OLEDB,ODBC
			if(psAppName.Length == 0)
				m_AppName = System.Configuration.ConfigurationSettings.AppSettings["AppName"];
			else
				m_AppName = psAppName[0];
			// The config path is fixed to Config.xml under the directory returned by
			// CUtility.GetWinDir. A missing file stops construction before any database type is
			// read.
			string ConfigFile;
			ConfigFile = CUtility.GetWinDir() + "\\Config.xml";
			if(!File.Exists(ConfigFile))
			{
				throw new Exception("配置文件不存在,無法連接資料庫.");
			}
			m_CmdType = CmdType.SQL;
			m_InTrans = false;

			// The type must be set before CreateConnection, which switches on m_DBType. An unknown
			// DBTYPE value makes Enum.Parse throw here.
			SetDBType(CUtility.XmlGetValue(m_AppName,"DBTYPE",ConfigFile));
			mConn = CreateConnection();
			// The connection opens straight away, so a bad login makes the constructor throw an
			// exception whose message has a "ConnToDB:" prefix.
			ConnToDB(m_AppName,mConn);
		}
		#endregion

		#region 私用函數
		/// <summary>
		/// 連接到資料庫.
		/// </summary>
		/// <param name="psAppName">組態文件中相應段.</param>
		/// <param name="pConn">資料庫連接.</param>
		private string ConnToDB(string psAppName, IDbConnection pConn)
		{
			// DBType 在組態檔中設置為:MSSQL,ORACLE,OLEDB,ODBC
			//Microsoft SQL Server  mssql (SqlConnection)
			//Oracle                oracle (OracleConnection)
			//OLE DB Provider       oledb (OleDbConnection)
			//ODBC                  odbc (OdbcConnection)

			string ConfigFile;
			ConfigFile = CUtility.GetWinDir() + "\\Config.xml";

			// DBTYPE is read under m_AppName, while the keys below use psAppName. Every caller
			// passes m_AppName, so both name the same section.
			string sDBType = CUtility.XmlGetValue(m_AppName,"DBTYPE",ConfigFile);
			m_DBType = (DBType)Enum.Parse(typeof(DBType), sDBType.ToUpper());

			string fDataSource,fInitialCatalog,fUserID,fPassWord;
			string strDbConn = "";
			string ErrorMsg = "";

			fDataSource = CUtility.XmlGetValue(psAppName,"SERVERNAME",ConfigFile);
			fInitialCatalog = CUtility.XmlGetValue(psAppName,"DBNAME",ConfigFile);
			fUserID = CUtility.XmlGetValue(psAppName,"USERNAME",ConfigFile);
			fPassWord = CUtility.XmlGetValue(psAppName,"USERPWD",ConfigFile);
			
			// The stored USERPWD goes through CUtility.Decrypt, and the result is what goes into
			// the connection string.
			fPassWord = CUtility.Decrypt(fPassWord);

			switch(m_DBType)
			{
				case DBType.MSSQL:

					strDbConn = "Connect timeout=30;Data Source=" + fDataSource +	
						";Initial Catalog=" + fInitialCatalog + 
						";User ID=" + fUserID +
						";Password=" + fPassWord;
					break;
				case DBType.ORACLE:

					strDbConn = "Data Source=" + fDataSource +	
						";User ID=" + fUserID + 
						";Password=" + fPassWord;
					break;
				case DBType.OLEDB:

					strDbConn = "Provider=SQLOLEDB.1" + 
						";Persist Security Info=False;Connect timeout=30;Data Source=" + fDataSource +	
						";Initial Catalog=" + fInitialCatalog + 
						";User ID=" + fUserID + 
						";Password=" + fPassWord;					
					break;
				case DBType.ODBC:
					// For ODBC, the SERVERNAME value becomes the leading part of the connection
					// string rather than a server name. A trailing ';' is ensured before the UID
					// and PWD pairs are appended.
					if(!(fDataSource.EndsWith(";")))
					{
						fDataSource += ";";
					}
					strDbConn = fDataSource +	
						";UID=" + fUserID + 
						";PWD=" + fPassWord;					
					break;
				// For Access, SERVERNAME is used as the database file path given to the Jet
				// provider.
				case DBType.ACCESS:
					// Provider=Microsoft.Jet.OLEDB.4.0;user id=admin;password=admin;data source="c:\\bin\\db1.mdb"												
					strDbConn = "Provider=Microsoft.Jet.OLEDB.4.0" +
						";Data Source=" + fDataSource +
						";User ID=" + fUserID + 
						";Password=" + fPassWord;
					break;
			}
			m_ConnString = strDbConn;

			// Success always returns an empty string. Any failure while setting the string or
			// opening is rethrown as a new Exception carrying only the message, prefixed with
			// "ConnToDB:".
			try
			{
				pConn.ConnectionString = strDbConn;
				pConn.Open();
				return "";
			}
			catch(Exception e)
			{
				ErrorMsg = "ConnToDB:" + e.Message;
				throw new Exception(ErrorMsg);
			}
		}
		#endregion 

		#region 屬性
		public string AppName
		{
			get { return m_AppName; }
		}
		public DBType DBType
		{
			get { return m_DBType; }
		}
		public bool InTrans
		{
			get { return m_InTrans; }
		}
		public string ConnectionString
		{
			get { return m_ConnString; }
		}
		public CmdType CmdType
		{
			get { return m_CmdType; }
			set { m_CmdType = value; }
		}
		/// <summary>
		/// Returns the transaction connection while InTrans is true, otherwise the main one.
		/// Outside a transaction the main connection may be Closed between calls.
		/// </summary>
		public IDbConnection Connection
		{
			get
			{ 
				if(m_InTrans) return mTransConn; 
				else return mConn;
			}
		}

		private DBType SetDBType(string psDBType)
		{
			m_DBType = (DBType)Enum.Parse(typeof(DBType),psDBType.ToUpper());
			return m_DBType;
		}
		#endregion

		/// <summary>
		/// 獲取參數.
		/// </summary>
		/// <param name="pParams"></param>
		/// <returns></returns>
		private string GetParams(params object[] pParams)
		{
			// Joins the arguments' string forms with commas, and only when CmdType is SP or
			// Function; otherwise it returns "". Values go in as written, so string arguments must
			// carry their own quotes: (5, "'A'") gives "5,'A'".
			string sGetParams = "";
			// 參數字符串(CmdType.SP Or CmdType.Function)
			if(m_CmdType == CmdType.SP || m_CmdType == CmdType.Function)
			{
				if(pParams.Length > 0)
				{
					for(int i=0;i<=pParams.Length-1;i++)
					{
						sGetParams += pParams[i] + ",";
					}
					// Removes the comma left after the last value. An empty array skips the loop
					// and yields "".
					if(sGetParams.EndsWith(","))
						sGetParams = sGetParams.Substring(0,sGetParams.Length-1);
				}
			}
			return sGetParams;
		}
		/// <summary>
		/// Outside a transaction it makes sure mConn is open, builds a fresh command and runs it.
		/// The finally block then disposes the command and closes mConn, even on failure. Inside a
		/// transaction it reuses mTransCommand and leaves the connection open. It returns "" on
		/// success, and failures throw with the statement text in the message.
		/// </summary>
		public string ExecNonQuery(string psSQL,params object[] pParams)
		{
			IDbCommand m_Command = null;
			string ErrorMsg = "";
			string sParam = "";
			// 參數字符串(CmdType.SP Or CmdType.Function)
			if(m_CmdType == CmdType.SP || m_CmdType == CmdType.Function)
			{
				sParam = GetParams(pParams);
			}
			if(!m_InTrans)
			{
				if(mConn.State == ConnectionState.Closed)
					ConnToDB(m_AppName,mConn);
				m_Command = mConn.CreateCommand();
				m_Command.CommandType = CommandType.Text;
				// SP example: psSQL "usp_Save" with params (1, "'x'") gives "execute usp_Save
				// 1,'x'".
				if(m_CmdType == CmdType.SP) 
					m_Command.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					// A name without a dot gets the dbo schema: "GetTotal" with (3) becomes
					// "select dbo.GetTotal(3)", while "s.GetTotal" stays "select s.GetTotal(3)".
					if(psSQL.IndexOf(".") >= 0)
						m_Command.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						m_Command.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					m_Command.CommandText = psSQL;
					// Only plain SQL is prepared, and pParams is ignored in this mode.
					m_Command.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}
			}
			else
			{
				// The shared transaction command keeps the transaction BeginTrans attached to it.
				// Only its type and text change per call.
				mTransCommand.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) 
				{
					mTransCommand.CommandText = "execute " + psSQL + " " + sParam;
				}
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						mTransCommand.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						mTransCommand.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					mTransCommand.CommandText = psSQL;
					mTransCommand.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}				

			}
			try
			{
				if(!m_InTrans)
				{
					m_Command.ExecuteNonQuery(); 
				}
				else
				{
					mTransCommand.ExecuteNonQuery();
				}
			}
			catch(Exception e)
			{
				ErrorMsg = e.Message;
				throw new Exception("ExecNonQuery: " + psSQL + "\n\r" + ErrorMsg);
			}
			finally
			{					
				if(!m_InTrans)
				{
					m_Command.Dispose();
					mConn.Close();
				}   
			}	
			return ErrorMsg;
		}
		/// <summary>
		/// Outside a transaction the reader uses CommandBehavior.CloseConnection. mConn therefore
		/// stays open after this returns and closes when the caller closes the reader, which the
		/// caller owns. Inside a transaction the reader runs on mTransConn without that flag.
		/// </summary>
		public IDataReader ExecReader(string psSQL,params object[] pParams)
		{
			IDataReader m_DataReader = null;
			IDbCommand m_Command = null;
			string ErrorMsg = "";
			string sParam = "";

			// 參數字符串(CmdType.SP Or CmdType.Function)
			if(m_CmdType == CmdType.SP || m_CmdType == CmdType.Function)
			{
				sParam = GetParams(pParams);
			}

			if(!m_InTrans)
			{
				if(mConn.State == ConnectionState.Closed)
					ConnToDB(m_AppName,mConn);
				m_Command = mConn.CreateCommand();
				m_Command.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) 
					m_Command.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						m_Command.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						m_Command.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					m_Command.CommandText = psSQL;
					m_Command.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}
			}
			else
			{
				mTransCommand.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) 
				{
					mTransCommand.CommandText = "execute " + psSQL + " " + sParam;
				}
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						mTransCommand.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						mTransCommand.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					mTransCommand.CommandText = psSQL;
					mTransCommand.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}				

			}
			try
			{
				if(!m_InTrans)
				{
					m_DataReader = m_Command.ExecuteReader(CommandBehavior.CloseConnection); 
				}
				else
				{
					m_DataReader = mTransCommand.ExecuteReader();
				}
			}
			catch(Exception e)
			{
				ErrorMsg = e.Message;
				throw new Exception("ExecReader: " + psSQL + "\n\r" + ErrorMsg);
			}
			finally
			{					
				if(!m_InTrans)
				{
					// Only the command is disposed here, because closing mConn would cut off the
					// reader being returned.
					m_Command.Dispose();
				}   
			}	
			return m_DataReader;
		}
		/// <summary>
		/// Returns the first column of the first row as the provider gives it, or null when there
		/// is no row. Outside a transaction it closes mConn afterwards.
		/// </summary>
		public object ExecScalar(string psSQL,params object[] pParams)
		{
			IDbCommand m_Command = null;
			string ErrorMsg = "";
			string sParam = "";
			object obj = null;

			// 參數字符串(CmdType.SP Or CmdType.Function)
			if(m_CmdType == CmdType.SP || m_CmdType == CmdType.Function)
			{
				sParam = GetParams(pParams);
			}
			if(!m_InTrans)
			{
				if(mConn.State == ConnectionState.Closed)
					ConnToDB(m_AppName,mConn);
				m_Command = mConn.CreateCommand();
				m_Command.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) 
					m_Command.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						m_Command.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						m_Command.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					m_Command.CommandText = psSQL;
					m_Command.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}
			}
			else
			{
				mTransCommand.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) mTransCommand.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						mTransCommand.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						mTransCommand.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					mTransCommand.CommandText = psSQL;
					mTransCommand.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}				
			}
			try
			{
				if(!m_InTrans) obj = m_Command.ExecuteScalar(); else obj = mTransCommand.ExecuteScalar();
			}
			catch(Exception e)
			{
				ErrorMsg = e.Message;
				throw new Exception("ExecScalar: " + psSQL + "\n\r" + ErrorMsg);
			}
			finally
			{					
				if(!m_InTrans)
				{
					m_Command.Dispose();
					mConn.Close();
				}
			}	
			return obj;
		}
		/// <summary>
		/// An empty string stands for both no row and database NULL.
		/// </summary>
		public string ExecString(string psSQL,params object[] pParams)
		{
			object obj = null;

			try
			{
				obj = ExecScalar(psSQL,pParams);				
			}
			catch(Exception e)
			{
				throw e;
			}
			if(obj == null || obj == DBNull.Value) return "";
			return obj.ToString();
		}

		/// <summary>
		/// No row and NULL both give false. Other values go through Convert.ToBoolean, so a numeric
		/// 1 gives true and a string other than True/False throws.
		/// </summary>
		public bool ExecBoolean(string psSQL,params object[] pParams)
		{
			object obj = null;

			try
			{
				obj = ExecScalar(psSQL,pParams);				
			}
			catch(Exception e)
			{
				throw e;
			}
			if(obj == null || obj == DBNull.Value) return false;
			return System.Convert.ToBoolean(obj);
		}

		/// <summary>
		/// int.MinValue marks no row or NULL, so callers can tell it apart from a real 0. Values
		/// outside the Int32 range make Convert.ToInt32 throw OverflowException.
		/// </summary>
		public int ExecInt(string psSQL,params object[] pParams)
		{
			object obj = null;

			try
			{
				obj = ExecScalar(psSQL,pParams);				
			}
			catch(Exception e)
			{
				throw e;
			}
			if(obj == null || obj == DBNull.Value) return int.MinValue;
			return System.Convert.ToInt32(obj);
		}

		/// <summary>
		/// No row and NULL both become 0, which looks the same as a stored zero.
		/// </summary>
		public decimal ExecDecimal(string psSQL,params object[] pParams)
		{
			object obj = null;

			try
			{
				obj = ExecScalar(psSQL,pParams);				
			}
			catch(Exception e)
			{
				throw e;
			}
			if(obj == null || obj == DBNull.Value) return 0;
			return System.Convert.ToDecimal(obj);
		}

		/// <summary>
		/// Builds the command the same way as the Exec methods, then fills a new DataSet through a
		/// provider-specific adapter. The finally block disposes the adapter and, outside a
		/// transaction, also the command and mConn.
		/// </summary>
		public DataSet GetDataSet(string psSQL,params object[] pParams)
		{
			IDbCommand m_Command = null;
			IDbDataAdapter m_DaHelper = null;
			DataSet m_DataSet;					
			string ErrorMsg = "";
			string sParam = "";

			// 參數字符串(CmdType.SP Or CmdType.Function)
			if(m_CmdType == CmdType.SP || m_CmdType == CmdType.Function)
			{
				sParam = GetParams(pParams);
			}
			if(!m_InTrans)
			{
				// 連接
				if(mConn.State == ConnectionState.Closed)
					ConnToDB(m_AppName,mConn);
				m_Command = mConn.CreateCommand();
				m_Command.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) 
					m_Command.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						m_Command.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						m_Command.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					m_Command.CommandText = psSQL;
					m_Command.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}
			}
			else
			{
				mTransCommand.CommandType = CommandType.Text;
				if(m_CmdType == CmdType.SP) mTransCommand.CommandText = "execute " + psSQL + " " + sParam;
				else if(m_CmdType == CmdType.Function)
				{
					if(psSQL.IndexOf(".") >= 0)
						mTransCommand.CommandText = "select " + psSQL.Trim() + "(" + sParam + ")";
					else
						mTransCommand.CommandText = "select dbo." + psSQL.Trim() + "(" + sParam + ")";
				}
				else if(m_CmdType == CmdType.SQL)
				{
					mTransCommand.CommandText = psSQL;
					mTransCommand.Prepare();
				}
				else
				{
					ErrorMsg = "ExecNonQuery:SQL 語句參數類型錯誤.";
				}				
			}
			try
			{
				m_DaHelper = CreateDataAdapter();
				// The adapter's concrete type must match m_DBType, because SetSelectCommand casts
				// both arguments to the classes for that type.
				if(!m_InTrans)
					SetSelectCommand(ref m_DaHelper,ref m_Command);
				else
					SetSelectCommand(ref m_DaHelper,ref mTransCommand);
				m_DataSet = new DataSet();
				m_DaHelper.Fill(m_DataSet);
			}
			catch(Exception e)
			{
				ErrorMsg = e.Message;
				throw new Exception("GetDataset: " + psSQL + "\n\r" + ErrorMsg);
			}
			finally
			{
				DisposeDataAdapter(ref m_DaHelper);
				if(!m_InTrans)
				{
					m_Command.Dispose();
					mConn.Close();
				}   
			}					
			return m_DataSet;
		}

		/// <summary>
		/// Returns only the first result table. A statement with no result set leaves Tables empty,
		/// and the indexer throws.
		/// </summary>
		public DataTable GetDataTable(string psSQL,params object[] pParams)
		{
			DataSet m_DataSet;
			m_DataSet = GetDataSet(psSQL,pParams);
			return m_DataSet.Tables[0];
		}
		
		/// <summary>
		/// Returns null only for a DBType value outside the five named members.
		/// </summary>
		public IDbDataAdapter CreateDataAdapter()
		{
			switch(m_DBType)
			{
				case DBType.MSSQL:
					return new SqlDataAdapter();
				case DBType.ORACLE:
					return new OracleDataAdapter();
				case DBType.OLEDB:
					return new OleDbDataAdapter();
				case DBType.ODBC:
					return new OdbcDataAdapter();
				case DBType.ACCESS:
					return new OleDbDataAdapter();
				default: 
					return null; 
			}
		}
		/// <summary>
		/// Casts both arguments to the concrete classes for m_DBType. A mismatched pair throws
		/// InvalidCastException, and an unknown type leaves the adapter unchanged.
		/// </summary>
		public void SetSelectCommand(ref IDbDataAdapter da , ref IDbCommand cmd)
		{
			switch(m_DBType)
			{
				case DBType.MSSQL:
					((SqlDataAdapter)da).SelectCommand = (SqlCommand)cmd;
					break;
				case DBType.ORACLE:
					((OracleDataAdapter)da).SelectCommand = (OracleCommand)cmd;
					break;
				case DBType.OLEDB:
					((OleDbDataAdapter)da).SelectCommand = (OleDbCommand)cmd;
					break;
				case DBType.ODBC:
					((OdbcDataAdapter)da).SelectCommand = (OdbcCommand)cmd;
					break;
				case DBType.ACCESS:
					((OleDbDataAdapter)da).SelectCommand = (OleDbCommand)cmd;
					break;
			}
		}
		/// <summary>
		/// Dispose is reached through the concrete class chosen by m_DBType. A null da makes the
		/// call throw NullReferenceException.
		/// </summary>
		public void DisposeDataAdapter(ref IDbDataAdapter da)
		{
			switch(m_DBType)
			{
				case DBType.MSSQL:
					((SqlDataAdapter)da).Dispose();
					break;
				case DBType.ORACLE:
					((OracleDataAdapter)da).Dispose();
					break;
				case DBType.OLEDB:
					((OleDbDataAdapter)da).Dispose();
					break;
				case DBType.ODBC:
					((OdbcDataAdapter)da).Dispose();
					break;
				case DBType.ACCESS:
					((OleDbDataAdapter)da).Dispose();
					break;

			}
		}
		/// <summary>
		/// Opens a separate connection from the same config section and starts a transaction on it,
		/// leaving mConn as it is. The transaction is reachable only through
		/// mTransCommand.Transaction, which CommitTrans and RollbackTrans rely on.
		/// </summary>
		public bool BeginTrans()
		{
			mTransConn = CreateConnection();
			ConnToDB(m_AppName,mTransConn);
			mTransCommand = mTransConn.CreateCommand();
			IDbTransaction mTransaction = mTransConn.BeginTransaction();
			mTransCommand.Transaction = mTransaction;
			// This is set last, so a failed open or BeginTransaction leaves the instance outside
			// transaction mode.
			m_InTrans = true;
			return true;
		}

		/// <summary>
		/// Needs a prior BeginTrans; without one, mTransCommand is null and this throws. After the
		/// commit the command is disposed and the connection closed, and later calls go back to
		/// mConn.
		/// </summary>
		public bool CommitTrans()
		{
			mTransCommand.Transaction.Commit();
			mTransCommand.Dispose();
			mTransConn.Close();
			m_InTrans = false;
			return true;
		}

		/// <summary>
		/// Follows the same sequence as CommitTrans. If Rollback throws, m_InTrans stays true.
		/// </summary>
		public bool RollbackTrans()
		{

			mTransCommand.Transaction.Rollback();
			mTransCommand.Dispose();
			mTransConn.Close();
			m_InTrans = false;
			return true;
		}

		/// <summary>
		/// Starts the transaction with a T-SQL statement instead of an IDbTransaction, so
		/// mTransCommand.Transaction stays null. CommitTrans and RollbackTrans cannot end it; the
		/// distributed commit and rollback must be used.
		/// </summary>
		public bool BeginDistributedTrans()
		{
			mTransConn = CreateConnection();
			ConnToDB(m_AppName,mTransConn);
			mTransCommand = mTransConn.CreateCommand();
			mTransCommand.CommandText = "BEGIN DISTRIBUTED TRANSACTION";
			mTransCommand.ExecuteNonQuery();
			m_InTrans = true;
			return true;
		}

		/// <summary>
		/// Does nothing outside a transaction but still returns true. It reuses the same
		/// mTransCommand that ran the statements to send COMMIT TRANSACTION.
		/// </summary>
		public bool CommitDistributedTrans()
		{
			if(m_InTrans)
			{
				mTransCommand.CommandText = "COMMIT TRANSACTION";
				mTransCommand.ExecuteNonQuery();
				mTransCommand.Dispose();
				mTransConn.Close();
				m_InTrans = false;
			}
			return true;
		}

		/// <summary>
		/// Mirrors CommitDistributedTrans, sending ROLLBACK TRANSACTION only while m_InTrans is
		/// true.
		/// </summary>
		public bool RollbackDistributedTrans()
		{

			if(m_InTrans)
			{
				mTransCommand.CommandText = "ROLLBACK TRANSACTION";
				mTransCommand.ExecuteNonQuery();
				mTransCommand.Dispose();
				mTransConn.Close();
				m_InTrans = false;
			}
			return true;
		}

		/// <summary>
		/// Returns an unopened connection; ConnToDB sets its string and opens it.
		/// </summary>
		private IDbConnection CreateConnection()
		{
			switch(m_DBType)
			{
				case DBType.MSSQL:
					return new SqlConnection();
				case DBType.ORACLE:
					return new OracleConnection();
				case DBType.OLEDB:
					return new OleDbConnection();
				case DBType.ODBC:
					return new OdbcConnection();
				case DBType.ACCESS:
					return new OleDbConnection();
				default: 
					return null; 
			}
		}
		/// <summary>
		/// Closes only mConn. A transaction connection stays open until a commit or rollback.
		/// </summary>
		public void CloseConn()
		{
			if(mConn.State != ConnectionState.Closed)
				mConn.Close();
		}
	}
	#endregion
}
