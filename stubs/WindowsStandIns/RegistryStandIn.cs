// Stand-in for the Windows registry's local machine hive: an in-memory tree of keys and values
// that the caller fills in, opened through IRegistryKeyAdapterFactory.
using System;
using System.Collections.Generic;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.StandIns
{
    internal sealed class RegistryStandIn : IRegistryKeyAdapterFactory
    {
        private readonly Dictionary<string, Dictionary<string, object>> _keys = new(StringComparer.OrdinalIgnoreCase);

        public void SetValue(string keyPath, string name, object value)
        {
            if (!_keys.TryGetValue(keyPath, out var values))
            {
                _keys[keyPath] = values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            values[name] = value;
        }

        public IRegistryKeyAdapter CreateLocalMachine()
        {
            return new Key(this, string.Empty);
        }

        private sealed class Key(RegistryStandIn registry, string path) : IRegistryKeyAdapter
        {
            public IRegistryKeyAdapter OpenSubKey(string name)
            {
                string subPath = path.Length == 0 ? name : path + "\\" + name;
                // Only paths given a value through SetValue exist here, so a bare parent key gives
                // null, unlike the registry, where every existing key's parent exists.
                return registry._keys.ContainsKey(subPath) ? new Key(registry, subPath) : null;
            }

            public object GetValue(string name)
            {
                return registry._keys.TryGetValue(path, out var values) && values.TryGetValue(name, out var value) ? value : null;
            }

            public void Dispose()
            {
            }
        }
    }
}
