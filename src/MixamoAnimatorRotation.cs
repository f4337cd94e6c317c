/*
 * Event kinds and rotation modes for animator-driven spawned effects.
 */
using UnityEngine;

public enum MixamoAnimatorEventType {Instantiate, FireMethod, ParticleAutoDeactivate}
public enum MixamoAnimatorRotation {NONE, MatchTarget, Random_X, Random_Y, Random_Z, Random_XY, Random_XZ, Random_YZ, Random_XYZ}
