/*
 * Keeps its object on the point of Terrain-layer geometry under the mouse cursor while it is not
 * flagged as attached to a wall.
 */
using UnityEngine;

public class schematicScript : MonoBehaviour {

    RaycastHit hit;
    bool isAttachedToWall;

	// Update is called once per frame
	void Update () {
        if (Camera.current != null && !isAttachedToWall)
        {
            Physics.Raycast(Camera.current.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("Terrain"));
            transform.position = hit.point;
        }
    }
}
