using System.Web;

namespace ElreDor.Classes
{
    /// <summary>
    /// Common result properties shared by data access classes.
    /// </summary>
    public class CommonProp
    {
        #region Error Variables
        /// <summary>
        /// Holds "success" or the full exception text from the last data call.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        public bool IsSuccess
        {
            get;
            set;
        }
        #endregion
    }
}
