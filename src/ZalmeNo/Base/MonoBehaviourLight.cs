/*
 * An empty subclass of MonoBehaviour that adds no members.
 */
using UnityEngine;

namespace ZalmeNo.Base
{
    public class MonoBehaviourLight : MonoBehaviour
    {
    }
}
