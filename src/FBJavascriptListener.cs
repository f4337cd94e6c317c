/*
 * Declares a Unity component that has no fields or methods of its own.
 */
using Card;

using static UberNet;

using UnityEngine;

using UberLogger;

using Prime31;

public class FBJavascriptListener : MonoBehaviour
{
}
