using UnityEngine;

/// <summary>
/// Receives whether a failed task was resolved successfully.
/// </summary>
public interface ITaskExceptionHandler {
	void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException);
}
