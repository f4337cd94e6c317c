/*
 * Empty component with only a public parameterless constructor.
 */
using UnityEngine;

public class ReplayRecorder : MonoBehaviour
{
    public ReplayRecorder() { }
}
