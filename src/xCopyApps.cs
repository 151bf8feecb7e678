/*
 * Holds a source path and a destination path as a pair, with no behavior of its own.
 */
namespace MigrateToxLab20
{
    public class xCopyApps
    {
       public string SourcePath { get; set; }
       public string DestPath { get; set; }

    }
}
