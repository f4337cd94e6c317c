/*
 * Populate records the names of a bundle's objects, and LoadAll later loads them back from an
 * AssetBundle in the same order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class BundleManifest : MonoBehaviour {
	public string[] BundleContents;

	public void Populate( IList< Object > objs ) {
		BundleContents = new string[ objs.Count ];
		for( int i = 0; i < objs.Count; ++i ) {
			BundleContents[i] = objs[i].name;
		}
	}
	
	/// <summary>
	/// Coroutine that loads one name at a time, yielding each frame until its request is done, then
	/// appends the asset to outObjects.
	/// </summary>
	public IEnumerator LoadAll( AssetBundle bundle, IList< Object > outObjects ) {
		foreach( string objName in BundleContents ) {
			AssetBundleRequest request = bundle.LoadAsync( objName, typeof( UnityEngine.Object ) );
			while( request.isDone == false ) {
				yield return 0;
			}
			outObjects.Add( request.asset );
		}
	}
}
