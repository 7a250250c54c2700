/*
 * Moves the camera between an overview anchor above the terrain and the hero's HeroCam child,
 * using a string state. SetupCamera must run first. It sets per-layer cull distances, reads the
 * PlayerController on the parent, finds the hero anchor and places the overview anchor over the
 * start point from terrain heights. switchToHero and switchToOverview only set a transitional
 * state. Update then glides the camera, switches to "hero" or "overview" on arrival, and from then
 * on pins the camera to that anchor.
 */
using UnityEngine;

public class CameraControllerScript : MonoBehaviour
{
    public proceduralScript terrainScript;
    PlayerController playerControl;
    float posX, posY, posZ;
    float cameraHeightAdjustmentSpeed = 1f;
    int i;
    int directionY;

    public Transform heroCamTrans;

    public Transform overviewCamTrans;

    public string state = "overview";

    public void SetupCamera(Vector3 startpoint)
    {
        // There is one entry per Unity layer (32): every layer is culled at 220 except layer 20,
        // which is culled at 22000.
        float[] dist = new float[32];
        {
            for (i = 0; i < 32; i++)
            {
                dist[i] = 220;
            }
            dist[20] = 22000;
        }
        GetComponent<Camera>().layerCullDistances = dist;

        playerControl = transform.parent.GetComponent<PlayerController>();
        heroCamTrans = playerControl.Hero.transform.Find("HeroCam").transform;

        // pointmap is indexed [z, x]. A start point of (400, _, 350) reads pointmap[250, 400], and
        // a value of 0.1 gives y = 0.1 * 600 + 70 = 130. Both indices must fall inside the map.
        float y = terrainScript.pointmap[Mathf.RoundToInt(startpoint.z) - 100, Mathf.RoundToInt(startpoint.x)] * 600f + 70;

        posX = startpoint.x;
        posY = y;
        posZ = startpoint.z + 50;

        overviewCamTrans.position = new Vector3(posX, posY, posZ);
        transform.position = overviewCamTrans.position;
    }

    public void switchToHero()
    {
        state = "switchingToHero";
    }
    public void switchToOverview()
    {
        state = "switchingToOverview";
    }


    void Update()
    {
        if(state == "switchingToHero")
        {
            // The speed scales with the distance between the two anchors, so the move takes about
            // half a second whatever that distance is; the rotation at 3x takes about a third of a
            // second.
            transform.position = Vector3.MoveTowards(transform.position, heroCamTrans.position, Time.deltaTime * Vector3.Distance(overviewCamTrans.position, heroCamTrans.position) * 2f);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, heroCamTrans.rotation, Time.deltaTime * Quaternion.Angle(overviewCamTrans.rotation, heroCamTrans.rotation) * 3f);

            // The transition ends within 0.3 units, after which the "hero" branch snaps the camera
            // exactly onto the anchor.
            if (Vector3.Distance(transform.position, heroCamTrans.position) < 0.3f)
            {
                state = "hero";
            }
        }
        if (state == "switchingToOverview")
        {
            transform.position = Vector3.MoveTowards(transform.position, overviewCamTrans.position, Time.deltaTime * Vector3.Distance(overviewCamTrans.position, heroCamTrans.position) * 2f);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, overviewCamTrans.rotation, Time.deltaTime * Quaternion.Angle(overviewCamTrans.rotation, heroCamTrans.rotation) * 3f);

            if (Vector3.Distance(transform.position, overviewCamTrans.position) < 0.3f)
            {
                state = "overview";
            }
        }

        if(state == "hero")
        {
            transform.position = heroCamTrans.position;
            transform.rotation = heroCamTrans.rotation;
        }
        if(state == "overview")
        {
            transform.position = overviewCamTrans.position;
            transform.rotation = overviewCamTrans.rotation;

            // The height is sampled 30 units behind the anchor in z, and the anchor moves toward
            // it by at most cameraHeightAdjustmentSpeed per frame. A target 5 units away takes 5
            // frames. The camera copies the anchor before this step, so it trails the anchor by
            // one frame.
            float centerHeight = terrainScript.pointmap[Mathf.RoundToInt(overviewCamTrans.position.z) - 30, Mathf.RoundToInt(overviewCamTrans.position.x)] * 600f + 70;
            overviewCamTrans.position = Vector3.MoveTowards(overviewCamTrans.position, new Vector3(overviewCamTrans.position.x, centerHeight, overviewCamTrans.position.z), cameraHeightAdjustmentSpeed);
        }     
    }
}
