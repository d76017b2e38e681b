/*
 * Adds no members to ScreenFunction; only its type marks it as a separate kind of function.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionAdditional : ScreenFunction
    {

    }
}
