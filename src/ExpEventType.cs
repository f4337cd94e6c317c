/// <summary>
/// Fixed events that grant experience; the amount for each is set per event in
/// ExperienceManager.EventExperience.
/// </summary>
public enum ExpEventType
{
    COMPLETE_TASK,
}
