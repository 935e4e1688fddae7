// Stand-in for Unity's MonoBehaviour: the engine is not rebuilt, so this is an empty base class.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }
}
