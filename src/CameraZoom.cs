using UnityEngine;

public class CameraZoom : MonoBehaviour 
{
	public float MinFov = 5f;
	public float MaxFov = 30f;
    public float WheelZoomSpeed;

    public Vector2 MinDragScale;
    public Vector2 MaxDragScale;

    UIDraggableCamera dragCam;

    void Start()
    {
        dragCam = GetComponent<UIDraggableCamera>();    
    }
	
	void LateUpdate ()
    {
        if (Camera.main == null )
        {
            return;
        }

        //start the approximation from the current camera field of view
        float fov;
        float zoomIn = Input.GetAxis("Mouse ScrollWheel");
		
		fov = Camera.main.fieldOfView;
        // Dragging is switched back on every frame and only turned off while a pinch is in
        // progress.
        dragCam.enabled = true;

        //for 2 or more touches, we pinch zoom and stop dragging
        if (Input.touchCount >= 2)
        {
            //look at the two touches
            Touch touch0 = Input.GetTouch(0);
            Touch touch1 = Input.GetTouch(1);

            //find the original vector between the points
            Vector2 beginLine = touch0.position - touch1.position;
            //find the new vector between the points after the user has moved there fingers on the screen
            Vector2 endLine = touch0.position - touch0.deltaPosition - (touch1.position - touch1.deltaPosition);
            //use the change in magnitude as a slight approximation for the amount that the field of view should change by
            float change = ((endLine.magnitude - beginLine.magnitude) * .075f);
            //add that approximation to the field of view
            fov += change;

            dragCam.enabled = false;
        }
        //otherwise zoom with the mouse scroll wheel
        else if (zoomIn != 0 )
        {
            // Scaled against a 1024-pixel width, so on a 2048-wide screen the wheel zooms at half
            // the rate.
            fov -= zoomIn * (Time.deltaTime * (WheelZoomSpeed * (1024f / Screen.width)));
        }

        //snap our field of view between the min and max
        if (fov > MaxFov) fov = MaxFov;
        if (fov < MinFov) fov = MinFov;

        //update the actual main camera field of view
        Camera.main.fieldOfView = fov;
        // Drag scale follows zoom: at MinFov it uses MinDragScale, and at MaxFov it uses
        // MaxDragScale.
        dragCam.scale = Vector2.Lerp(MinDragScale, MaxDragScale, (fov- MinFov)/(MaxFov-MinFov));
    }
}
