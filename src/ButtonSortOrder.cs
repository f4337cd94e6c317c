/*
 * Holds an integer sort value on a UI object for other code to read.
 */
using UnityEngine;

public class ButtonSortOrder : MonoBehaviour
{
    public int SortValue;
}
