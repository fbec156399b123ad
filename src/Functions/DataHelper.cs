/*
 * Declares DataHelper, a class in SybeFen.Functions that has no members.
 */
namespace SybeFen.Functions
{
    public class DataHelper
    {
        #region Public Methods
        #endregion
    }
}
