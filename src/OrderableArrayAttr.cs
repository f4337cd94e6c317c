/*
 * An empty PropertyAttribute that marks an array field for a drawer.
 */
using UnityEngine;


public class OrderableArrayAttr : PropertyAttribute { }
