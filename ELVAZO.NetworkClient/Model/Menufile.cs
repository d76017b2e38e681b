/*
 * A menu file record: a MenufileGroup whose Beschreibung starts as a fixed name and which carries
 * a MenufileVersion.
 */
namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Menufile-Datensatz
	/// </summary>
	public class Menufile : MenufileGroup
	{
		public Menufile() : base()
		{
			this.Beschreibung = "ELVAZO";
		}
		#region Properties
		MenufileVersion m_version;
		public MenufileVersion Version
		{
			get { return m_version; }
			set { m_version = value; }
		}
		#endregion
	}
}
