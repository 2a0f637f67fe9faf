/*
 * In-memory description of one table: an ordered field list plus optional rows of values, which an
 * IDbCreator turns into CREATE TABLE and INSERT statements.
 */
using System;
using System.Collections;

namespace ADONETUtilities
{
	/// <summary>
	/// Summary description for TableDefinition.
	/// </summary>
	public class TableDefinition
	{
		private string m_strName = "";
	
		/// <summary>
		/// Field order is the column order in the generated SQL, and it is also the index used to
		/// read each data row.
		/// </summary>
		private ArrayList m_aFields = new ArrayList();

		/// <summary>
		/// Each entry is an object[] whose element i supplies the value for field i.
		/// </summary>
		private ArrayList m_aDataRows = new ArrayList();

		public TableDefinition()
		{
		}

		public TableDefinition(string strName)
		{
			m_strName = strName;
		}
		
		#region Properties

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public ICollection Fields
		{
			get { return m_aFields; }
		}

		public int FieldCount
		{
			get { return m_aFields.Count; }
		}

		/// <summary>
		/// Returns null rather than throwing if the entry is not a FieldDefinition; an out-of-range
		/// index throws from the ArrayList.
		/// </summary>
		public FieldDefinition this[int i]
		{
			get
			{
				return m_aFields[i] as FieldDefinition;
			}
		}

		public bool HasData
		{
			get { return (m_aDataRows.Count > 0); }
		}

		public ICollection DataRows
		{
			get { return m_aDataRows; }
		}

		#endregion Properties

		#region Manage Field Definitions
		
		public void AddField(FieldDefinition def)
		{
			m_aFields.Add(def);
		}

		public void AddField(string strName, Type typeField, int iLength,
			bool bPrimary, bool bAutoIncrement, bool bAllowNull)
		{
			FieldDefinition def = new FieldDefinition(strName, typeField, iLength);
			def.AllowNull = bAllowNull;
			def.AutoIncrement = bAutoIncrement;
			// PrimaryKey is set last because its setter forces AllowNull false; setting it before
			// AllowNull would let bAllowNull undo that.
			def.PrimaryKey = bPrimary;
			m_aFields.Add(def);
		}

		public void AddField(string strName, Type typeField, int iLength)
		{
			m_aFields.Add(new FieldDefinition(strName, typeField, iLength));
		}

		public void AddField(string strName, Type typeField)
		{
			m_aFields.Add(new FieldDefinition(strName, typeField));
		}

		public void AddFields(FieldDefinition[] aFields)
		{
			m_aFields.AddRange(aFields);
		}

		public void RemoveField(FieldDefinition def)
		{
			m_aFields.Remove(def);
		}

		public void RemoveFieldAt(int i)
		{
			m_aFields.RemoveAt(i);
		}

		#endregion Manage Field Definitions

		#region Manage Data Rows

		public void AddDataRow(object[] aDataRow)
		{
			m_aDataRows.Add(aDataRow);
		}

		#endregion Manage Data Rows
	}
}
