/*
 * Keeps a YAML list of this machine's network adapters in a file under Cfg.PathInfoFolder and
 * tells whether the current hardware shares a MAC address with that saved list. Init must run
 * first: it fixes the file path, enumerates the current adapters, then either loads the saved list
 * or, when the file is absent, writes the current one. CheckAdapters and GetMacAddresses read the
 * two lists, and Save replaces both the file and the loaded list with the current adapters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Google.Protobuf;
using ZalmeNo.Utils;
using UnityEngine;
using YamlDotNet.Serialization;

namespace SolreTec.Common.Internal.Client
{
    public class MacAddressChecker
    {
        /// <summary>
        /// Snapshot of one adapter that can be written to and read from YAML; the deserializer
        /// builds it through the parameterless constructor, and the live interface object is kept
        /// out of the file.
        /// </summary>
        [Serializable]
        public class NetworkAdapter
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public OperationalStatus OperationalStatus { get; set; }

            public string Mac { get; set; }
            public byte[] MacBytes { get; set; }
            [YamlIgnore]
            public NetworkInterface Adapter;
            
            public NetworkAdapter()
            {
                
            }
            public NetworkAdapter(NetworkInterface adapter)
            {
                Id = adapter.Id;
                Name = adapter.Name;
                Description = adapter.Description;
                Type = adapter.NetworkInterfaceType;
                OperationalStatus = adapter.OperationalStatus;
                Adapter = adapter;
                var address = adapter.GetPhysicalAddress();
                MacBytes = address.GetAddressBytes();
                Mac = ZalmeNo.Internal.KeyUtils.ToKeyString(ByteString.CopyFrom(MacBytes));
            }

            public override string ToString()
            {
                return $"{nameof(Id)}: {Id}, {nameof(Name)}: {Name}, {nameof(Description)}: {Description}, {nameof(Type)}: {Type}, {nameof(Mac)}: {Mac}, Status={OperationalStatus.ToString()}";
            }
        }

        /// <summary>
        /// Matching is case-sensitive, so both spellings are listed; an adapter whose name or
        /// description contains either one is dropped.
        /// </summary>
        private readonly List<string> _excludeKeys = new List<string>()
        {
            "virtual",
            "Virtual"
        };
        private const string MacFileName = "mac.device_id";
        private List<NetworkAdapter> _adaptersLoaded = new List<NetworkAdapter>();
        private List<NetworkAdapter> _adaptersCurrent = new List<NetworkAdapter>();
        private string _macPath;

        public void Init()
        {
            // The path is computed only once, on the first Init.
            if (string.IsNullOrEmpty(_macPath))
                _macPath = Path.Combine(ZalmeNo.Cfg.PathInfoFolder, MacFileName);
            ZalmeNo.Log.Info($"Load MAC collection from {_macPath}");
            _adaptersCurrent = GetAdapters();

            if (File.Exists(_macPath))
            {
                var deserializer = new Deserializer();
                try
                {
                    using var reader = File.OpenText(_macPath);
                    // An empty file deserializes to null, which becomes an empty list. On a read
                    // error the previous loaded list stays, so CheckAdapters then finds no match.
                    _adaptersLoaded = 
                        deserializer.Deserialize<List<NetworkAdapter>>(reader) ??
                        new List<NetworkAdapter>();
                }
                catch (Exception e)
                {
                    ZalmeNo.Log.Error($"Fail to load device list: {e.Message}\n{e.StackTrace}");
                }
            }
            else
            {
                Save();
            }
            ZalmeNo.Log.Info($"adapters load =\n{string.Join("\n", _adaptersLoaded)}\ncurrent =\n{string.Join("\n", _adaptersCurrent)}");
        }

        /// <summary>
        /// True when at least one current MAC appears in the saved list, so replacing one of three
        /// adapters still passes. If either list is empty the result is false.
        /// </summary>
        public bool CheckAdapters()
        {
            return _adaptersCurrent.Any(current => _adaptersLoaded.Any(old => old.Mac == current.Mac));
        }

        public List<ByteString> GetMacAddresses()
        {
            return _adaptersCurrent
                .Select(a => ByteString.CopyFrom(a.MacBytes))
                .ToList();
        }
        
        private List<NetworkAdapter> GetAdapters()
        {
            return FilterNetworkInterfaces(NetworkInterface.GetAllNetworkInterfaces())
                .Select(s => new NetworkAdapter(s))
                .ToList();
        }
        private List<NetworkInterface> FilterNetworkInterfaces(NetworkInterface[] adapters)
        {
            return adapters
                .Where(a => !_excludeKeys.Any(ex => a.Description.Contains(ex) || a.Name.Contains(ex)) && a.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .ToList();
        }

        public void Save()
        {
            // With no adapters found nothing is written, so an empty list never overwrites a saved
            // one.
            if (_adaptersCurrent.Count == 0)
                return;
            var serializer = new Serializer();
            try
            {
                using (var writer = new StreamWriter(_macPath, false))
                {
                    serializer.Serialize(writer, _adaptersCurrent);
                }
                // After this, the loaded and current fields share one list instance.
                _adaptersLoaded = _adaptersCurrent;
                ZalmeNo.Log.Info($"Save network adapters:\n{string.Join("\n", _adaptersLoaded)}");
            }
            catch (Exception e)
            {
                ZalmeNo.Log.Error($"Fail to save network adapters: {e.Message}\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Diagnostic only: logs every adapter and then the filtered ones through Unity's
        /// Debug.Log, without touching stored state.
        /// </summary>
        public void PrintAllMacAddresses()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            Debug.Log($"*** ALL adapters count = {adapters.Length}");
            adapters
                .Select(s => new NetworkAdapter(s))
                .ForEach(Debug.Log);
            var filtered = FilterNetworkInterfaces(adapters);
            Debug.Log($"*** FILTERED adapters count = {filtered.Count}");
            filtered
                .Select(s => new NetworkAdapter(s))
                .ForEach(Debug.Log);
        }
    }
}
