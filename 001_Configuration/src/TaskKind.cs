namespace Configuration
{
    /// <summary>
    /// Kind of an automation task (AutomationTask.Type) and of a route's delivery method. The
    /// numbers are stored in task XML; il..ip are the same five kinds as Email..Execution.
    /// </summary>
    public enum TaskKind
    {
        Unknown = -1,
        Email = 0, CredentialLog, Command, AccountLog, Execution,
        Account = CredentialLog, Remote = Command, Service = AccountLog, Other = Execution,
        il = Email, im = CredentialLog, @in = Command, io = AccountLog, ip = Execution,
        Execute = Execution
    }
}
