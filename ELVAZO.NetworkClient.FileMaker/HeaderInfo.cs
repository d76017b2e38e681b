namespace ELVAZO.NetworkClient.FileMaker
{
	/// <summary>
	/// A column of a downloaded list: its title and the widest content of the column (title or data).
	/// </summary>
	public class HeaderInfo
	{
		public string Title { get; set; }
		public int Length { get; set; }
	}
}
