/*
 * Pairs a stored value with a readable description. ToString returns the description, so a list of
 * these shows text while Value keeps the data.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFieldValue
    {
        string fieldValue;

        string fieldDescription;

        public string Value
        {
            get
            {
                return fieldValue;
            }
            set
            {
                fieldValue = value;
            }
        }


        public string Description
        {
            get
            {
                return fieldDescription;
            }
            set
            {
                fieldDescription = value;
            }
        }

        /// <summary>
        /// Leaves both strings null, in which case ToString returns null.
        /// </summary>
        public ScreenFieldValue()
        {
        }
        
        /// <summary>
        /// Sets both parts at once. No argument is checked, so null is accepted.
        /// </summary>
        public ScreenFieldValue(string value, string description)
        {
            this.Value = value;
            this.Description = description;
        }

        public override string ToString()
        {
            return this.Description;
        }
    }
}
