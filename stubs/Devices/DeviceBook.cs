// Stands in for the phone's own stores that the app writes to (contacts, calendar, dialer, speaker,
// notification shade, USB port): each keeps what it is handed as a JSON list in a file of its own
// (<data folder>/devices/<name>.json), where a run or a test can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Devices
{
    public class DeviceBook<T>
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
        readonly object sync = new object();

        public DeviceBook(string dataFolder, string name)
        {
            File = Path.Combine(dataFolder, "devices", name + ".json");
        }

        public string File { get; }

        public List<T> Items
        {
            get
            {
                lock (sync)
                    return System.IO.File.Exists(File) ? JsonSerializer.Deserialize<List<T>>(System.IO.File.ReadAllText(File)) : new List<T>();
            }
        }

        /// <summary>
        /// Changes the kept list and writes it back, as one step.
        /// </summary>
        public void Update(Action<List<T>> change)
        {
            lock (sync)
            {
                var items = Items;
                change(items);
                Directory.CreateDirectory(Path.GetDirectoryName(File));
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(items, options));
            }
        }

        public void Add(T item) => Update(items => items.Add(item));
    }
}
