/*
 * Forwards the events of a project scanner as this relay's own events. Attach subscribes eight
 * handlers to the scanner obtained from MonitorBase.Create and then starts it. Each handler passes
 * the scanner's arguments unchanged to Raise with the matching relay event, such as
 * ProjectDetected to Detected and ProjectStopped to Stopped.
 */
using System;

/// <summary>Relays the events of the project scanner.</summary>
internal sealed class ComponentEventRelay : ComponentRelayBase
{
    #region [constructor]

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentEventRelay"/> class.
    /// </summary>
    /// <param name="descriptor">The descriptor.</param>
    internal ComponentEventRelay(ComponentDescriptor descriptor) : base(descriptor) { }

    #endregion

    #region [attribute.private]

    /// <summary>The project scanner.</summary>
    private ProjectInfoScanner Scanner
    {
        // Each read of this property calls MonitorBase.Create again with the same type and this
        // relay's descriptor, then casts the result to ProjectInfoScanner.
        get { return (ProjectInfoScanner)MonitorBase.Create(typeof(ProjectInfoScanner), Descriptor); }
    }

    #endregion

    #region [attribute.protected]

    /// <inheritdoc/>
    protected override string ComponentName { get { return StringResolver.Get(25394); } }

    #endregion

    #region [method.protected]

    /// <inheritdoc/>
    protected override void Attach()
    {
        // All handlers are attached before Start is called below, so events the scanner raises
        // while starting already reach the relay.
        Scanner.ProjectDetected += new EventHandler<ComponentEventArgs>(this.OnProjectDetected);
        Scanner.Updated += new EventHandler<ComponentEventArgs>(this.OnUpdated);
        Scanner.ProjectAdded += new EventHandler<ComponentEventArgs>(this.OnProjectAdded);
        Scanner.ProjectRemoved += new EventHandler<ComponentEventArgs>(this.OnProjectRemoved);
        Scanner.Started += new EventHandler<ComponentEventArgs>(this.OnStarted);
        Scanner.ProjectStopped += new EventHandler<ComponentEventArgs>(this.OnProjectStopped);
        Scanner.Failed += new EventHandler<ComponentEventArgs>(this.OnFailed);
        Scanner.Completed += new EventHandler<ComponentEventArgs>(this.OnCompleted);
        Scanner.Start();
    }

    #endregion

    #region [event]

    /// <summary>
    /// The sender is not passed on, so relay subscribers receive only the scanner's original
    /// arguments.
    /// </summary>
    private void OnProjectDetected(object sender, ComponentEventArgs args)
    {
        Raise(Detected, args);
    }

    private void OnUpdated(object sender, ComponentEventArgs args)
    {
        Raise(Updated, args);
    }

    private void OnProjectAdded(object sender, ComponentEventArgs args)
    {
        Raise(Added, args);
    }

    private void OnProjectRemoved(object sender, ComponentEventArgs args)
    {
        Raise(Removed, args);
    }

    private void OnStarted(object sender, ComponentEventArgs args)
    {
        Raise(Started, args);
    }

    private void OnProjectStopped(object sender, ComponentEventArgs args)
    {
        Raise(Stopped, args);
    }

    private void OnFailed(object sender, ComponentEventArgs args)
    {
        Raise(Failed, args);
    }

    private void OnCompleted(object sender, ComponentEventArgs args)
    {
        Raise(Completed, args);
    }

    #endregion
}
