using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable owner of tasks, notified on completion and load.
/// </summary>
public interface ITaskable : ISerializable {
	void TaskComplete(Task task);
	void TaskLoaded(Task task);

    int SerializedReferenceId { get; set; }
    void ReportPendingTasks(List<Task> tasks);
}
