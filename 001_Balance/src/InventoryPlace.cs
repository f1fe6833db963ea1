/*
 * A grid slot that destroys its item image when it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryPlace : MonoBehaviour
{
	public GameObject imageInstance;

	private void OnDestroy()
	{
		Destroy(imageInstance);
	}
}
