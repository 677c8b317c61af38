using System;

sealed class ProgressNotifier : EventWaiter<ProgressInfo>
{
    protected override void Subscribe(EventHandler<ProgressInfo> action)
    {
        EventHub.ProgressRequested += action;
        EventHub.RequestProgress();
    }

    protected override void Unsubscribe(EventHandler<ProgressInfo> action)
    {
        EventHub.ProgressRequested -= action;
    }

    protected override void Prepare(EventHandler<ProgressInfo> action)
    {
        EventHub.ProgressReported += action;
    }

    protected override void Release(EventHandler<ProgressInfo> action)
    {
        EventHub.ProgressReported -= action;
    }
}
