namespace Configuration
{
    /// <summary>
    /// Base of automation tasks: the state of the task's last export and the service's result
    /// of its last run (Context).
    /// </summary>
    public abstract class StatefulBase
    {
        public ExportFormat State;

        public Payload Context;
    }
}
