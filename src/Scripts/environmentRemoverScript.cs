/*
 * Deletes environment objects once at start by overlapping this object's box and/or capsule
 * collider against the two environment layers, telling each hit object to destroy itself, then
 * removing this marker object.
 */
using UnityEngine;

public class environmentRemoverScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
       

        if(this.GetComponent<BoxCollider>()!=null){
            foreach (Collider collider in Physics.OverlapBox(this.transform.position+this.GetComponent<BoxCollider>().center, this.GetComponent<BoxCollider>().size/2f, this.transform.rotation,LayerMask.GetMask("Environment","EnvironmentHidden"))){
                collider.GetComponent<EnvironmentObjectScript>().destroyObject();
            }
        }

        if(this.GetComponent<CapsuleCollider>()!=null){
            // The capsule ignores the collider's height and spans 20 units below to 20 above its
            // center, so only the radius limits it sideways.
            foreach (Collider collider in Physics.OverlapCapsule(this.transform.position+this.GetComponent<CapsuleCollider>().center+new Vector3(0,-20,0),this.transform.position+this.GetComponent<CapsuleCollider>().center+new Vector3(0,20,0),this.GetComponent<CapsuleCollider>().radius,LayerMask.GetMask("Environment","EnvironmentHidden"))){
                collider.GetComponent<EnvironmentObjectScript>().destroyObject();
            }
        }


        Destroy(this.gameObject);

    }

}
