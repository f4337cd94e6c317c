/*
 * Inspector-editable list that pairs each bundled object with the objects that refer to it, plus
 * verify and dependency flags. ExecuteInEditMode makes the component run in the editor as well as
 * in play mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class BundleManager : MonoBehaviour {
	[Serializable]
	public class Contents {
		public Object BundledObject;
		public List< Object > Referrers = new List< Object >();
	};
	public List< Contents > contents;
	
	public bool VerifyNow = false;	// set to verify when object is saved
	public bool IncludeDependencies = true;

	public void Add( Object bundledObj, Object referrer ) {
	}
	
	public void Remove( Object bundledObj, Object referrer ) {
	}
	
	public void Verify() {
	}
	
	public void BuildIphone( string path ) {
	}
}
