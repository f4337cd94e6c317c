// Stand-in for the AnimatorEvents package (AnimatorEvents, AnimEvent): events fired at set times of an Animator state.
using System;
using UnityEngine;

public class AnimatorEvents : MonoBehaviour
{
    public AnimEvent[] Events = new AnimEvent[0];
}

[Serializable]
public class AnimEvent
{
    // Re-arms the event for a replay of its state. The headless Animator plays no animation, so no
    // event has fired and there is nothing to re-arm.
    public void Reset()
    {
    }
}
