/*
 * A serializable menu entry that names a program, a program mode and Ubidx. Two entries are equal
 * when all three strings match.
 */
using System;

namespace ELVAZO.NetworkClient.Model
{
	[Serializable]
	public class MenufileItem : MenufileEntry
	{
		#region Properties
		private string m_program;
		public string Program
		{
			get { return m_program; }
			set { m_program = value; }
		}
		private string m_programMode;
		public string ProgramMode
		{
			get { return m_programMode; }
			set { m_programMode = value; }
		}
		private string m_ubidx;
		public string Ubidx
		{
			get { return m_ubidx; }
			set { m_ubidx = value; }
		}
		#endregion
		
		#region Public Interface
		/// <summary>
		/// Uses string ==, an ordinal comparison, so two nulls match. Other entry data and the
		/// runtime type of obj beyond MenufileItem are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			MenufileItem comp = obj as MenufileItem;
			if(comp != null && comp.Program == this.Program && comp.ProgramMode == this.ProgramMode && comp.Ubidx == this.Ubidx)
			{
				return true;
			}
			return false;
		}
		public override int GetHashCode()
		{
			return Tuple.Create(Program, ProgramMode, Ubidx).GetHashCode();
		}
		#endregion
	}
}
