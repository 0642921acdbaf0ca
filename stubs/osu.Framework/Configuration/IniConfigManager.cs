// A stand-in for osu!framework: settings kept in an ini file of "key = value" lines in a storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using osu.Framework.Bindables;
using osu.Framework.Platform;

namespace osu.Framework.Configuration
{
    /// <summary>
    /// The file is read once, after the defaults are declared, and written again whenever a
    /// setting changes (and on <see cref="Save"/>). Lines whose key is not a declared setting
    /// are left out when the file is written.
    /// </summary>
    public abstract class IniConfigManager<TLookup> : ConfigManager<TLookup>
        where TLookup : struct, Enum
    {
        private readonly Storage storage;
        private readonly object fileLock = new object();
        private bool loading;

        /// <summary>The name of the file in the storage.</summary>
        protected virtual string Filename => "game.ini";

        protected IniConfigManager(Storage storage)
        {
            this.storage = storage;

            InitialiseDefaults();
            Load();
        }

        /// <summary>Reads the file, when there is one, into the declared settings.</summary>
        public void Load()
        {
            if (storage == null || !storage.Exists(Filename))
                return;

            string[] lines;

            lock (fileLock)
            {
                using (var reader = new StreamReader(storage.GetStream(Filename, FileAccess.Read, FileMode.Open)))
                    lines = reader.ReadToEnd().Split('\n');
            }

            loading = true;

            try
            {
                foreach (string rawLine in lines)
                {
                    string line = rawLine.TrimEnd('\r');
                    int equals = line.IndexOf('=');

                    if (equals < 0 || line.TrimStart().StartsWith('#'))
                        continue;

                    string key = line.Substring(0, equals).Trim();
                    string value = line.Substring(equals + 1).Trim();

                    if (!Enum.TryParse(key, out TLookup lookup))
                        continue;

                    IBindable bindable;
                    lock (ConfigStore)
                        ConfigStore.TryGetValue(lookup, out bindable);

                    try
                    {
                        bindable?.Parse(value);
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException || e is NotSupportedException)
                    {
                        // a value that does not parse leaves the default
                    }
                }
            }
            finally
            {
                loading = false;
            }
        }

        public override void Save()
        {
            if (storage == null)
                return;

            List<string> lines;
            lock (ConfigStore)
                lines = ConfigStore.OrderBy(p => p.Key).Select(p => $"{p.Key} = {p.Value}").ToList();

            lock (fileLock)
            {
                using (var writer = new StreamWriter(storage.GetStream(Filename, FileAccess.Write, FileMode.Create)))
                {
                    foreach (string line in lines)
                        writer.WriteLine(line);
                }
            }
        }

        protected override void OnValueChanged(TLookup lookup)
        {
            if (!loading)
                Save();
        }
    }
}
