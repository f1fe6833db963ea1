/*
 * Game panel element that shows the current target task; GamePanel moves it next to the game log.
 */
using UnityEngine;

public class TargetTaskUI : MonoBehaviour
{
}
