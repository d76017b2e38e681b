namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// Columns of fixed width, divided by a space.
    /// </summary>
    public class PrnFile : TxtFile
    {
        protected override string Separator { get { return " "; } }
    }
}
