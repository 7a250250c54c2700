using UnityEngine;

public class rotatingObjectScript : MonoBehaviour {

	public float rotationSpeedX;
	public float rotationSpeedY;
	public float rotationSpeedZ;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(rotationSpeedX,rotationSpeedY,rotationSpeedZ);
		if(transform.localRotation.x>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.x-360,transform.localRotation.y,transform.localRotation.z);
		if(transform.localRotation.y>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.x,transform.localRotation.y-360,transform.localRotation.z);
		if(transform.localRotation.y>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.x,transform.localRotation.y,transform.localRotation.z-360);
	}
}
