using System.Collections.Generic;

/// <summary>
/// Static, lazily created registry of open modal objects.
/// </summary>
public class UIManager
{
	private List<object> ModalObjects;

	private static UIManager internalInstance;

	private static UIManager instance
	{
		get
		{
			if (UIManager.internalInstance == null)
			{
				UIManager.internalInstance = new UIManager();
			}
			return UIManager.internalInstance;
		}
	}

	private UIManager()
	{
		this.ModalObjects = new List<object>();
		Bar.Init();
	}

	public static void AddModalObject(object obj)
	{
		UIManager.instance.ModalObjects.Add(obj);
	}

	public static void RemoveModalObject(object obj)
	{
		// Removes every copy of obj, so each add does not need a matching removal.
		UIManager.instance.ModalObjects.RemoveAll((object element) => element == obj);
	}

	public static bool ModalExists()
	{
		// Null entries at the front are dropped, but nulls behind a live entry stay until they
		// reach the front.
		while (UIManager.instance.ModalObjects.Count > 0)
		{
			if (UIManager.instance.ModalObjects[0] == null)
			{
				UIManager.instance.ModalObjects.RemoveAt(0);
			}
			else
			{
				break;
			}
		}
		return UIManager.instance.ModalObjects.Count > 0;
	}
}
