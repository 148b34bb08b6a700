/*
 * Rotates its transform each frame about one local axis chosen by the axis field, at speed degrees
 * per second; scaling by Time.deltaTime keeps that rate independent of frame rate.
 */
using UnityEngine;

public class Spin : MonoBehaviour {

    public float speed = 20f;
    public enum eAxis { X, Y, Z };
    public eAxis axis = eAxis.Y;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        switch (axis)
        {
            case eAxis.X:
                this.transform.Rotate(Time.deltaTime * speed, 0, 0);
                break;
            case eAxis.Y:
                this.transform.Rotate(0, Time.deltaTime * speed, 0);
                break;
            case eAxis.Z:
                this.transform.Rotate(0, 0, Time.deltaTime * speed);
                break;
            default:    //do not spin
                break; 
        }
	}


}
