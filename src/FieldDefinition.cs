/*
 * Holds one column's settings (name, .NET type, length, key, identity and nullability), which the
 * creators read when writing CREATE TABLE and INSERT SQL. Length may hold the MaxLength value to
 * mark an unbounded text column.
 */
using System;

namespace ADONETUtilities
{
	/// <summary>
	/// Describes a single column of a table definition.
	/// </summary>
	public class FieldDefinition
	{
		/// <summary>
		/// This is a length sentinel. IsMaxLength compares against it, and both creators map a
		/// string field with this length to LONG or text instead of a fixed CHAR size.
		/// </summary>
		public const int MaxLength = -1;

		private string m_strName = "";
		private Type m_typeField = null;
		private int m_iLength = 0;
		private bool m_bPrimaryKey = false;
		private bool m_bAutoIncrement = false;
		private bool m_bAllowNull = true;

		public FieldDefinition()
		{
		}

		public FieldDefinition(string strName, Type fldType)
		{
			m_strName = strName;
			m_typeField = fldType;
		}

		public FieldDefinition(string strName, Type fldType, int iLength)
		{
			m_strName = strName;
			m_typeField = fldType;
			m_iLength = iLength;
		}

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public Type FieldType
		{
			get { return m_typeField; }
			set { m_typeField = value; }
		}

		public int Length
		{
			get { return m_iLength; }
			set { m_iLength = value; }
		}

		public bool IsMaxLength
		{
			get { return m_iLength == MaxLength; }
		}

		public bool PrimaryKey
		{
			get { return m_bPrimaryKey; }
			set 
			{ 
				m_bPrimaryKey = value;
				// Turning the key on forces AllowNull off, but turning it off leaves AllowNull
				// false.
				if(value)
					m_bAllowNull = false;
			}
		}

		public bool AutoIncrement 
		{
			get { return m_bAutoIncrement; }
			set { m_bAutoIncrement = value; }
		}

		public bool AllowNull 
		{
			get { return m_bAllowNull; }
			set { m_bAllowNull = value; }
		}

		public void SetMaxLength()
		{
			m_iLength = MaxLength;
		}
	}
}
