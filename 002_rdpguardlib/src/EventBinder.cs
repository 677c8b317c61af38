/*
 * Presenter that subscribes to four change events on a Notifier and forwards each event's args
 * through IRefreshable.d, paired with one of its own values.
 */
using System;

internal sealed class EventBinder : PresenterBase
{
	internal EventBinder(ViewContext context)
		: base(context)
	{
	}

	/// <summary>
	/// Resolved through the service locator on every access, not cached.
	/// </summary>
	private Notifier NotifierService => (Notifier)ServiceLocator.a(typeof(Notifier), base.ah_);

	protected override string DisplayName => ResourceText.bh(12086);

	protected override void BindEvents()
	{
		NotifierService.ajg += new EventHandler<ChangeArgs>(NotifyBo);
		NotifierService.ajh += new EventHandler<ChangeArgs>(NotifyDisplayName);
		NotifierService.e += new EventHandler<ChangeArgs>(NotifyE);
		NotifierService.h += new EventHandler<ChangeArgs>(NotifyH);
		// Called only after all four handlers are attached.
		NotifierService.a();
	}

	private void NotifyBo(object sender, ChangeArgs args)
	{
		((IRefreshable)this).d(this.bo, args);
	}

	/// <summary>
	/// base.DisplayName calls PresenterBase's getter, not the override above.
	/// </summary>
	private void NotifyDisplayName(object sender, ChangeArgs args)
	{
		((IRefreshable)this).d(base.DisplayName, args);
	}

	private void NotifyE(object sender, ChangeArgs args)
	{
		((IRefreshable)this).d(this.e, args);
	}

	private void NotifyH(object sender, ChangeArgs args)
	{
		((IRefreshable)this).d(this.h, args);
	}
}
