/*
 * Removes an environment object from the terrain's per-tile list before destroying it, and
 * switches its layer between 16 and 21 to show or hide it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentObjectScript : MonoBehaviour
{
    public int tile;

    public string type;

    public void destroyObject()
    {
        // A tile of -1 means the object is in no list; tiles count from 1, so tile 4 uses list
        // index 3.
        if(tile != -1)
        {
            GameObject.Find("Terrain").GetComponent<proceduralScript>().environmentObjects[tile - 1].Remove(gameObject);

        }

        Destroy(gameObject);
    }

    bool shown = true;
    public void hide()
    {
        shown = false;
        StartCoroutine("HideDelay");
    }

    IEnumerator HideDelay()
    {
        yield return new WaitForSeconds(0.8f);
        // If show() runs within the 0.8 s wait, it resets shown and the pending layer change is
        // dropped.
        if (!shown)
        {
            gameObject.layer = 21;
        }
    }

    public void show()
    {
        gameObject.layer = 16;
        shown = true;
    }
}
