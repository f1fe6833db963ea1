/*
 * Shows R.Seed as text once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeedTextUI : MonoBehaviour
{
    [SerializeField]
    private Text text;

    private void Start()
    {
        text.text = R.Seed.ToString();
    }
}
