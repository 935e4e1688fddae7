/*
 * Flag data that CalreNex reads and writes as YAML.
 */
namespace SolreTec.Common.SystemSrc
{
    public class CalreNexData
    {
        public bool DisableLogoFlag { get; set; }
    }
}
