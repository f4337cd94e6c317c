/*
 * Global static state: library and world mode flags, and the shared hand UI.
 */
using UnityEngine;

public class CardHandUI
{
	public static bool bIsLibraryMode;
	public static ICardHandUI instance;
	public static bool bIsWorldMode = true;
}
