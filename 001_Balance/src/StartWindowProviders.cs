/*
 * Empty marker component; its prefab carries the provider components that StartWindowsController
 * collects.
 */
using UnityEngine;

public class StartWindowProviders : MonoBehaviour
{
}
