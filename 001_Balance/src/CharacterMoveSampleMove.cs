/*
 * Sends a NavMeshAgent to wherever a left click hits scene geometry. A helper also projects a
 * point onto the ground plane and marks it with a spawned object.
 */
using UnityEngine;

public class CharacterMoveSampleMove : MonoBehaviour {
    private NavMeshAgent agent;

    public GameObject marker;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void SetCharacterTarget(Vector3 mousePos) {
        LogModule<LogModuleConfigs.Global>.e("SetCharacterTarget Mouse Position " + mousePos);

        // Projects the point onto the y = 0 plane, since dot is minus its height: (3, 2, 5)
        // becomes (3, 0, 5). A marker instance is then placed there.
        float dot = - Vector3.Dot(Vector3.up, mousePos);

        var projected = mousePos + Vector3.up*dot;

        LogModule<LogModuleConfigs.Global>.e("SetCharacterTarget Project Position " + projected);

        agent.destination = projected;

        var instantiateObj = GameObject.Instantiate(marker);

        instantiateObj.transform.position = projected;
    }

    private void Update()
    {
        // On left-button release, casts a ray from the main camera through the cursor; a miss
        // leaves the destination unchanged.
        if (Input.GetMouseButtonUp(0))
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                LogModule<LogModuleConfigs.Global>.e("Hit position " + hit.point, hit.collider.gameObject);
                agent.destination = hit.point;
            }
        }
    }
}
