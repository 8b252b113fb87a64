// Stands in for Xamarin.Essentials SecureStorage: keeps each value in a file of its own under
// the user's local app data folder (Xamarin.Essentials/SecureStorage), named by the key in hex.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object sync = new object();

        static string fileOf(string key)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "Xamarin.Essentials", "SecureStorage");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, string.Concat(Encoding.UTF8.GetBytes(key).Select(b => b.ToString("x2"))));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
            {
                var file = fileOf(key);
                return Task.FromResult(File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            // The value is kept as plain UTF-8 text, unlike Xamarin.Essentials, which encrypts it.
            // A null value gives an empty file here, where Xamarin.Essentials throws
            // ArgumentNullException.
            lock (sync)
                File.WriteAllText(fileOf(key), value, Encoding.UTF8);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (sync)
            {
                var file = fileOf(key);
                if (!File.Exists(file))
                    return false;
                File.Delete(file);
                return true;
            }
        }
    }
}
