/*
 * Shows a description box while the pointer is over a button and removes it on exit. On enter, if
 * displayingObjectName is non-empty, it instantiates descBox, fills it through setTexts and keeps
 * it in currentDescBox for the exit handler to destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class buttonScript : MonoBehaviour
{
    public PlayerFactionScript playerFaction;
        
    
       public string displayingObjectName;
       public GameObject descBox;
       private GameObject currentDescBox;
    public void OnMouseOverEnter()
    {
        if (displayingObjectName != "")
        {
            //building Buttons
            if (transform.name == "Button1" ||transform.name == "Button2" || transform.name == "Button3" || transform.name == "Button4"
            || transform.name == "Button5" || transform.name == "Button6" || transform.name == "Button7")
            {
                // For Button1 to Button7 the box goes under this button's parent and is told to
                // sit right of the cursor. Other buttons use the grandparent and keep the box's
                // default side.
                currentDescBox = Instantiate(descBox, transform.parent);
                currentDescBox.GetComponent<descriptionBoxScript>().isBuildingButton = false;
                currentDescBox.GetComponent<descriptionBoxScript>().setTexts(displayingObjectName, playerFaction);
            }
            else
            {
                currentDescBox = Instantiate(descBox, transform.parent.parent);

                currentDescBox.GetComponent<descriptionBoxScript>().setTexts(displayingObjectName, playerFaction);
            }
        }

    }

    public void OnMouseOverExit()
    {
        if (currentDescBox != null)
        {
            Destroy(currentDescBox.gameObject);
        }
    }
}
