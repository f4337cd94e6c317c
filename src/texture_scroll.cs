using UnityEngine;

public class texture_scroll : MonoBehaviour
{

	/// <summary>
	/// Using .material gives this renderer its own material instance.
	/// </summary>
	public Renderer rendererToAffect;	//the mesh renderer to affect, this will use .material, in cases where the same material has more than one texture scroll, you will need to add renderers and change the uscoll vscroll methods
	public float scrollSpeed = 0.5f;//the speed it will scroll.
	
	void Start() 
	{
		//get the mesh renderer, if you HAVEN'T set it in the editor
		if (rendererToAffect == null)
		{
			rendererToAffect = renderer;
		}
	}
	
	void Update() 
	{
		// Offset comes from total time, so scrolling is smooth and frame-rate independent.
		float offset = Time.time * scrollSpeed;//store it
		
		rendererToAffect.material.SetTextureOffset ("_MainTex", new Vector2(offset, 0));//set the offset
	}
}
