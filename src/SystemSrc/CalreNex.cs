/*
 * Lazily created singleton that holds CalreNexData, loaded as YAML from calrenex.data in
 * Cfg.PathInfoFolder, so that folder must be set before Instance is first read. If the file is
 * missing, the data stays null until CreateData is called. CreateData and Save both rewrite the
 * whole file.
 */
using System.IO;
using YamlDotNet.Serialization;
using ZalmeNo;

namespace SolreTec.Common.SystemSrc
{
    public class CalreNex
    {
        private const string DataFileName = "calrenex.data";
        private static CalreNex _instance;

        public static CalreNex Instance => _instance ??= new CalreNex();

        public CalreNexData CalreNexData { get; private set; }

        private static string DataPath => Path.Combine(Cfg.PathInfoFolder, DataFileName);

        private CalreNex()
        {
            if (!File.Exists(DataPath))
                return;
            using var reader = File.OpenText(DataPath);
            CalreNexData = new Deserializer().Deserialize<CalreNexData>(reader);
        }

        public void CreateData(CalreNexData data)
        {
            CalreNexData = data;
            Save();
        }

        public void Save()
        {
            using (var writer = new StreamWriter(DataPath, false))
            {
                new Serializer().Serialize(writer, CalreNexData);
            }
        }
    }
}
