// Stand-in for the maker's xLab.Types library: UniformFileNameHash, the stable hashed folder of a file key.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace xLab.Types
{
    public static class UniformFileNameHash
    {
        /// <summary>root/xx/yy, xx and yy the first two bytes (hex) of the MD5 of the key: the same key always gives the same folder.</summary>
        public static string StablePathFrom(string root, string key)
        {
            using var md5 = MD5.Create();
            byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            return Path.Combine(root, h[0].ToString("x2"), h[1].ToString("x2"));
        }
    }
}
