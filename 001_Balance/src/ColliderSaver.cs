/*
 * An empty MonoBehaviour; it adds no behaviour of its own to its object.
 */
using UnityEngine;
public class ColliderSaver : MonoBehaviour
{
}
