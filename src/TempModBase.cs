/*
 * Base for temporary modifiers that change a numeric member on components of a target object, as
 * described by a TempModSpec. The constructor fixes the target, spec and source id, while
 * subclasses decide expiry and may react to removal. TargetComponents finds components by the
 * spec's type name through reflection. ResolvedMemberInfos then picks, for each of those
 * components, the first double field or property with the spec's member name.
 */
using System;
using UnityEngine;
using System.Reflection;

public abstract class TempModBase {
	public abstract bool IsExpired {get;}
	
	public TempModBase(TempModTargetBase inTarget, TempModSpec spec, string inSourceId) {
		Target = inTarget;
		Spec = spec;
		//either use the autoset source id, or use the sourceid in the spec
		if( Spec.SourceId == "auto" ){
			SourceId = inSourceId;
		} else {
			SourceId = Spec.FullSourceId;
		}
	}
	
	//subclass owns these
	protected TempModBase() {		
	}
	
	//the specification for how we should alter things
	public TempModSpec Spec;
	//the id of the tempmod
	public string SourceId;

	
	//object for which we should update properties
	public TempModTargetBase Target {get; protected set;}
	
	//the actual components in the target object which we will alter
	private UnityEngine.Component[] internalTargetComponents;
	public UnityEngine.Component[] TargetComponents
	{
		get {
			// An empty result is not cached, so every access repeats the lookup and prints the
			// warning again until matching components exist.
			if(internalTargetComponents == null || internalTargetComponents.Length == 0) {
				internalTargetComponents = Target.TargetObject.GetComponents(Type.GetType(Spec.ComponentType));
			}
			if(internalTargetComponents.Length == 0) {
				MonoBehaviour.print("TempModBase could not find component " + Spec.ComponentType);
			}
			return internalTargetComponents;
		}
	}
	
	private System.Collections.Generic.List<MemberInfo> internalResolvedMemberInfos;
	public System.Collections.Generic.List<MemberInfo> ResolvedMemberInfos
	{
		get {
			// Like TargetComponents, an empty list is rebuilt on each access.
			if(internalResolvedMemberInfos == null || internalResolvedMemberInfos.Count == 0) {
				internalResolvedMemberInfos = new System.Collections.Generic.List<MemberInfo>();
				//go through every component we would target, resolving the target spec to memberinfos
				//storing them all in list
				foreach(UnityEngine.Component tryThisComponent in TargetComponents) {
					// Searches public and non-public instance members of every kind that carry
					// this name.
					MemberInfo[] members = tryThisComponent.GetType().GetMember(Spec.ComponentMember, MemberTypes.All, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
					
					foreach(MemberInfo candidate in members) {
						//see that it is of type double
						
						FieldInfo fi = candidate as FieldInfo;
						// Only double-typed members are kept, at most one per component, so the
						// list follows the order of TargetComponents.
						if(fi != null && fi.FieldType == typeof(Double) ) {
							internalResolvedMemberInfos.Add(candidate);
							//found it!
							break;
						}
						PropertyInfo pi = candidate as PropertyInfo;
						if(pi != null && pi.PropertyType == typeof(Double)) {
							internalResolvedMemberInfos.Add(candidate);
							//found it!
							break;
						}
					}
				}
				if(internalResolvedMemberInfos == null || internalResolvedMemberInfos.Count == 0 ) {
					MonoBehaviour.print ("Could not find tempmod member " + Spec.ComponentType + ' ' + Spec.ComponentMember);
				}
			}
			return internalResolvedMemberInfos;
		}
	}
	
	public virtual void OnRemoved() { }
}
