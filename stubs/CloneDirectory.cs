// Stand-in for the maker's DirectoryClone library: CloneDirectory copies a folder tree (overwriting) on a worker
// thread and reports its progress through a callback.
using System;
using System.IO;
using System.Threading.Tasks;

namespace DirectoryClone
{
    /// <summary>Implemented by the caller of CloneDirectory (the wizard's form); CloneDirectory needs nothing from it.</summary>
    public interface ICloneCallBack { }

    public enum State
    {
        SetUpBegin,             // first long: number of files to copy
        SetupNametIncrement,    // one file copied: first long its number (1-based), second long the total
    }

    public static class CloneDirectory
    {
        /// <summary>Copies every file and folder of <paramref name="src"/> into <paramref name="dest"/>; false when the
        /// source is missing or a copy fails.</summary>
        public static Task<bool> CloneDirAsync(string src, string dest, Action<State, string, long, long> cb) => Task.Run(() =>
        {
            try
            {
                if (!Directory.Exists(src)) return false;
                string root = Path.GetFullPath(src).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
                cb?.Invoke(State.SetUpBegin, src, files.Length, 0);
                Directory.CreateDirectory(dest);
                foreach (var dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(Path.Combine(dest, dir.Substring(root.Length)));
                for (int i = 0; i < files.Length; i++)
                {
                    File.Copy(files[i], Path.Combine(dest, files[i].Substring(root.Length)), true);
                    cb?.Invoke(State.SetupNametIncrement, files[i], i + 1, files.Length);
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"CloneDirAsync {src} -> {dest} failed: {e.Message}");
                return false;
            }
        });
    }
}
