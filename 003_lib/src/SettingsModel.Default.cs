using System;

sealed class ProgressNotifier : EventWaiter<ProgressInfo>
{
    protected override void Subscribe(EventHandler<ProgressInfo> action)
    {
        EventHub.ProfilesLoaded += action;
        EventHub.RequestProfiles();
    }

    protected override void Unsubscribe(EventHandler<ProgressInfo> action)
    {
        EventHub.ProfilesLoaded -= action;
    }

    protected override void Prepare(EventHandler<ProgressInfo> action)
    {
        EventHub.ProfilesSaved += action;
    }

    protected override void Release(EventHandler<ProgressInfo> action)
    {
        EventHub.ProfilesSaved -= action;
    }
}
