/*
 * Contract that SampleCreator drives: a connected target that creates and fills tables from
 * TableDefinition objects and may accept stored procedures.
 */
namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for IDBCreator.
	/// </summary>
	public interface IDbCreator
	{
		#region Properties

		bool IsConnected 
		{
			get;
		}

		bool SupportsStoredProcedures
		{
			get;
		}

		#endregion

		#region Methods

		bool CreateTable(TableDefinition def);

		bool LoadTable(TableDefinition def);

		bool CreateStoredProcedure(string strName, string strProcedure);

		#endregion
	}
}
