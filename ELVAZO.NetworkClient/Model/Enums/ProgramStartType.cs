/*
 * The function digit of a program start on the command line (program-FLR).
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ProgramStartType
    {
        Neuanlage = 1,
        Aendern = 2,
        Anzeigen = 3,
    }
}
