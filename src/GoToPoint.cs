/*
 * Sends a NavMeshAgent to the point clicked with the left mouse button, found by a raycast from
 * the main camera up to distance units, and moves the marker there; clicks that hit nothing in
 * range do nothing.
 */
using UnityEngine;
using UnityEngine.AI;

public class GoToPoint : MonoBehaviour {

    public NavMeshAgent navmesh;
    public GameObject marker;
    public float distance = 50f;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if (Input.GetMouseButtonDown(0)) { 
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, distance))
                {
                    navmesh.SetDestination(hit.point);
                    marker.transform.position = hit.point;
                }
        }
    }
}
