using UnityEngine;
 
[AddComponentMenu("LANRITRO/Streak")]
[RequireComponent(typeof(LineRenderer))]
public class Streak : MonoBehaviour
{
	public float width= 1.0f; 	// how wide the streak part is
	public float height= 2.0f; 	// how high the streak is, relative to the bounds of the camera
	public float lifeTime= 2f;  // how long the end fades out

	public Color startColor = Color.white;
	public Color endColor = new Color(1.0f,1.0f,1.0f,0.0f);

	private bool waitForMovement = false;
	private float currentTime = 0f;
	private int numPoints = 0;
	public LineRenderer line;
    private bool attachedToSelf = false;
    private Vector3 waitPos;
			
	// Use this for initialization
	void Start ()
	{
		line = GetComponent<LineRenderer>();
        line.SetVertexCount(0);
	}
	
// Update is called once per frame
	void LateUpdate ()
	{
		// With DoStreak(), the streak starts from the saved spot the first frame the object has
		// moved away from it.
		if (waitForMovement && waitPos != transform.position)
		{
			DoStreak(waitPos);
			waitForMovement = false;
		}
		
		if (numPoints == 0) { return; }
		
		currentTime += Time.deltaTime;
		if (currentTime >= lifeTime)
		{
			ClearStreak();
		}
		else
        {
            if (attachedToSelf)
            {
                // An attached streak keeps its end point on this object while it fades.
                line.SetPosition(1, transform.position);
            }
			float fadeFrac = currentTime / lifeTime;
			Color param = Color.Lerp(startColor, endColor, fadeFrac);
			line.SetColors(param, param);
		}		
	}
	
	// call from script or Animation Event
	public void DoStreak(Vector3 StartPos, Vector3 EndPos)
    {
		// Every streak starts from a clear line, and that also resets the fade timer.
		ClearStreak();
		numPoints = 2;
		line.SetVertexCount(2);

        // With no main camera the line keeps two points but is not positioned.
        if (Camera.main == null) { return; }
		Vector3 dir = Camera.main.WorldToScreenPoint(EndPos) - Camera.main.WorldToScreenPoint(StartPos);
        dir = Vector3.Normalize(dir);
        // A mostly horizontal screen direction leans toward height and a vertical one toward
        // width. A positive x flips the sign of the width.
        float param = Mathf.Lerp(width, height, Mathf.Abs(dir.x));
        if (dir.x > 0)
        {
            param *= -1.0f;
        }
        line.SetPosition(0, StartPos);
        line.SetPosition(1, EndPos);
        line.SetWidth(param, param);
		line.SetColors(startColor, startColor);
	}

    // call from script or Animation Event
    public void DoStreak(Vector3 StartPos)
    {
        DoStreak(StartPos, transform.position);
        // Set after the call because DoStreak(start, end) clears this flag.
        attachedToSelf = true;
    }

    // call from script or Animation Event
    public void DoStreak()
    {
        waitForMovement = true;
        waitPos = transform.position;
    }

	public void ClearStreak()
	{
        attachedToSelf = false;
		numPoints = 0;
		currentTime = 0f;
		line.SetVertexCount(0);
    }
}
