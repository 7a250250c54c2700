/*
 * Spins its object every frame by fixed per-axis degree amounts set in the Inspector, then wraps
 * any Euler angle above 360 back down by 360.
 */
using UnityEngine;

public class rotatingObjectScript : MonoBehaviour {

	/// <summary>
	/// Degrees added per frame, not per second, so the spin speed depends on the frame rate.
	/// </summary>
	public float rotationSpeedX;
	public float rotationSpeedY;
	public float rotationSpeedZ;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(rotationSpeedX,rotationSpeedY,rotationSpeedZ);
		// Each check rebuilds the whole local rotation from its Euler angles with only that one
		// axis reduced by 360, so an x of 370 becomes 10.
		if(transform.localRotation.eulerAngles.x>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x-360,transform.localRotation.eulerAngles.y,transform.localRotation.eulerAngles.z);
		if(transform.localRotation.eulerAngles.y>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x,transform.localRotation.eulerAngles.y-360,transform.localRotation.eulerAngles.z);
		if(transform.localRotation.eulerAngles.z>360)	transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x,transform.localRotation.eulerAngles.y,transform.localRotation.eulerAngles.z-360);
	}
}
