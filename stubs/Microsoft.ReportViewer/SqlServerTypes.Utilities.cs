// Stand-in for SqlServerTypes.Utilities (loads the SQL Server spatial types' native DLLs on Windows): nothing native to load here.
namespace SqlServerTypes
{
    public static class Utilities
    {
        public static void LoadNativeAssemblies(string rootApplicationPath)
        {
        }
    }
}
