/*
 * Returns two flags from a database check, whether the structure is valid and whether it is a
 * network database, as an immutable value set only through the constructor.
 */
namespace CalriRen.Services.Implementation
{
    public readonly struct DatabaseValidationResult
    {
        #region Public Constructors

        public DatabaseValidationResult(bool isValidStructure, bool isNetworkDatabase)
        {
            IsValidStructure = isValidStructure;
            IsNetworkDatabase = isNetworkDatabase;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool IsNetworkDatabase { get; }
        public bool IsValidStructure { get; }

        #endregion Public Properties
    }
}
