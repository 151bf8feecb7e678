/*
 * Holds string constants naming the xLab application and its servers, so that callers share a
 * single spelling for each name.
 */
namespace MigrateToxLab20
{
    // *******************
    // XmlNames
    // *******************    
    class XmlNames
    {
        public const string QueryServer = "QueryServer";
        public const string QueryClient = "QueryClient";
        public const string DataServer = "DataServer";
        public const string SyncServer = "SyncServer";
        public const string Xlab = "xLab";
    }
}
