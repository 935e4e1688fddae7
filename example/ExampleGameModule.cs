/*
 * A game module that only inherits AGameClientModule's behavior and adds nothing.
 */
using SolreTec.Common.Internal.Client;

namespace Example
{
    public class ExampleGameModule : AGameClientModule
    {
    }
}
