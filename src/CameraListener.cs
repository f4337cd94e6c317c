/*
 * Places this object each frame on the parent camera's forward ray, either where the ray reaches a
 * height set by the camera's field of view or, when bVertical is set, straight above where the ray
 * reaches LowestYValue.
 */
using UnityEngine;

public class CameraListener : MonoBehaviour {
    public float LowestYValue = 2f;
    public float HighestYValue = 100f;
	public bool bVertical = false;
    Camera cam;
    CameraZoom zoomCam;

	void Start () {
        cam = transform.parent.GetComponent<Camera>();
        zoomCam = cam.GetComponent<CameraZoom>();
	}
	
	// Update is called once per frame
	void LateUpdate () {

        float normFov = (cam.fieldOfView - zoomCam.MinFov) / (zoomCam.MaxFov - zoomCam.MinFov);

        // A field of view midway between MinFov and MaxFov gives 0.5 and, with the default
        // heights, an offset of 49.
        float heightOffset = (this.HighestYValue - this.LowestYValue) * normFov;
        
        Vector3 vcamForward = cam.transform.forward;
        Vector3 vCamPos = cam.transform.position;
		
		if(!bVertical)
		{
	        float fTranslateFor = (heightOffset + LowestYValue - vCamPos.y) / vcamForward.y;
			
	        transform.position = vCamPos + (fTranslateFor * vcamForward);
		}
		else
		{

			float fDistToGround = (LowestYValue - vCamPos.y) / (vcamForward.y);
			Vector3 ptOnGround =  vCamPos + fDistToGround * vcamForward;
			transform.position = ptOnGround + heightOffset * Vector3.up;
		}
	}
}
