// Stand-in for Unity's SerializeField attribute: it marks a field for the engine's inspector and does nothing here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
