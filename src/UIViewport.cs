using UnityEngine;

/// <summary>
/// Viewport support allows you to create a seamless layout using two (or more) cameras by marking the objects that control the size and position of the viewport. Put this script on the camera that's displaying your UI.
/// The way it functions is you tell it where the top-left and the bottom-right corners of the viewport are through other objects. In this example, it's done by referencing 2 objects. Once this is done,
/// the script will properly set the camera's rectangle rect, effectively cropping it to that space. The mid-points of each of the marker objects are used, allowing you to reposition them in order to define
/// the viewport as needed.
/// 
/// In your hierarchy, you would want to have 2 cameras -- one displaying your game, and one displaying your UI using this script. You would also want to have 2 marker objects as transform children
/// named "Area_TopLeft" and "Area_BottomRight" (this can be adjusted). Since the viewport rect's size and position will be changing, UI elements should be set to be anchored to the edges, and not the
/// center of the screen. This may require altering the layout of your elements somewhat, but will ensure proper placement of the UI independent of screen resolution.
/// 
/// The way the viewport is used will vary. In some games the sprite art style makes it preferable to define the visible area by constraining the horizontal vision using
/// separate markers. This also handles situations where you have extra solid UI elements on the right and left sides of the screen.
/// How to go about using this technique for setting the size and position of your cameras will be up to your discretion on a game per game basis.
/// 
/// As far as ordering UI elements in a layout that uses this viewport script -- the camera should be full screen, and elements ordered first within the hierarchy will be in the background. To
/// further control layering, it may also be necessary to set the "Normalized Z" value on the NGUI widgets, which lets you adjust sorting while staying within a given panel.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;

	public Transform topLeft;
	public Transform bottomRight;

	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null)
		{
			sourceCamera = Camera.main;
		}
	}

	void LateUpdate ()
	{
		// Both markers are required; without either one the camera rect and size are left
		// unchanged.
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// Values are viewport fractions from 0 to 1. Screen y grows upward, so the bottom edge
			// comes from the bottom-right marker. On a 1000x500 screen, markers at (100,450) and
			// (900,50) give rect (0.1, 0.1, 0.8, 0.8).
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			// Scaling by the rect height keeps world units per pixel equal to a full-screen camera
			// of size fullSize. With fullSize 1 and height 0.8, the size is 0.8.
			float size = fullSize * rect.height;

			// Properties are written only when the computed value differs.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
