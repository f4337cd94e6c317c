/*
 * Pairs a TempModSpec with the source id to hand to TempModBase.
 */
using UnityEngine;
public class TempModParam {
	public TempModParam(TempModSpec spec, string name) {
		mod = spec;
		source = name;
	}
	public TempModSpec mod; //spec to use as a base
	public string source; //sourceid for tempmodbase
}
