/*
 * Adds no members; it is a further kind of ScreenFunctionSearch, told apart only by its type.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionSearchFunction : ScreenFunctionSearch
    {
    }

}
