/*
 * Extends ScreenFunction with one flag, AlternateActions, a plain bool that starts false and has
 * no logic attached.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionSearch : ScreenFunction
    {
        bool alternateActions;

        public bool AlternateActions
        {
            get
            {
                return alternateActions;
            }
            set
            {
                alternateActions = value;
            }
        }
    }
}
