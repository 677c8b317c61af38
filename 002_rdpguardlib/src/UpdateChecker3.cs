/*
 * Caches the latest published version and the time the next online check is due, persisted as two
 * strings in settings slot 3. Subscribe either answers callers at once from the cache or, at most
 * once per day, starts an UpdateFetchJob and parks callers in a pending set until OnCheckCompleted
 * hands them all the same version. A lock guards the cached fields and the pending set, and
 * callbacks run outside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

internal sealed class UpdateChecker3
{
	public static UpdateChecker3 Instance
	{
		get
		{
			return UpdateChecker3.instance.Value;
		}
	}

	public UpdateChecker3(SettingsStore store, Func<DateTime> clock = null, string file = null)
	{
		this.store = store;
		Func<DateTime> func = clock;
		if (clock == null)
		{
			func = () => DateTime.UtcNow;
		}
		this.clock = func;
		this.LoadState(file);
	}

	public void Subscribe(Action<Version> callback)
	{
		UpdateFetchJob job = null;
		object obj = this.syncRoot;
		Version version;
		lock (obj)
		{
			// A check is already in flight, so the callback waits for its result; because the set
			// is a HashSet, the same delegate added twice runs once.
			if (this.pending != null)
			{
				this.pending.Add(callback);
				return;
			}
			version = this.latestVersion;
			DateTime now = this.clock();
			if (now >= this.nextCheck)
			{
				this.pending = new HashSet<Action<Version>>
				{
					callback
				};
				// The due time is pushed a day ahead and saved before the fetch starts, so a
				// failed check still waits a day before the next one.
				this.nextCheck = now.AddDays(1.0);
				this.Save();
				ProfileDocument request = new ProfileDocument();
				request.x = BuildInfo.Version;
				job = new UpdateFetchJob(request, this.nextCheck)
				{
					Completed = new EventHandler(this.OnCheckCompleted)
				};
			}
		}
		if (job == null)
		{
			UpdateChecker3.InvokeCallback(callback, version);
			return;
		}
		try
		{
			ServiceTask.StartBackground(job);
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bj(54596), ex));
			// Completing by hand drains and clears the pending set, so later subscribers are not
			// left waiting.
			this.OnCheckCompleted(job, EventArgs.Empty);
		}
	}

	private void OnCheckCompleted(object sender, EventArgs e)
	{
		Action<Version>[] callbacks = null;
		UpdateFetchJob job = (UpdateFetchJob)sender;
		Version version;
		object obj = this.syncRoot;
		lock (obj)
		{
			// The version is taken from the response only when the job reports IsStopped;
			// otherwise callbacks get the previously cached one.
			if (job.IsStopped)
			{
				this.latestVersion = job.Response.x;
				this.Save();
			}
			version = this.latestVersion;
			callbacks = Enumerable.ToArray<Action<Version>>(this.pending);
			this.pending = null;
		}
		Action<Version>[] array = callbacks;
		for (int index = 0; index < array.Length; index++)
		{
			UpdateChecker3.InvokeCallback(array[index], version);
		}
	}

	private static void InvokeCallback(Action<Version> action, Version arg)
	{
		try
		{
			action(arg);
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bj(54674), ex));
		}
	}

	private void LoadState(string path)
	{
		try
		{
			string[] array = this.store.GetValues(3);
			// With nothing in the store, the file is read instead, but a file over 4096 bytes is
			// refused.
			if (array.Length == 0 && File.Exists(path) && new FileInfo(path).Length > 4096L)
			{
				throw new InvalidDataException(StringTable.bj(54750));
			}
			if (array.Length == 0 && File.Exists(path))
			{
				array = File.ReadAllLines(path);
			}
			if (array.Length == 0)
			{
				return;
			}
			if (array.Length != 2)
			{
				throw new InvalidDataException(StringTable.bj(53777));
			}
			DateTime dateTime = new DateTime(long.Parse(array[0], CultureInfo.InvariantCulture), DateTimeKind.Utc);
			Version version = string.IsNullOrEmpty(array[1]) ? null : new Version(array[1]);
			DateTime t = this.clock().AddDays(1.0);
			// A stored due time more than a day away is clamped, e.g. one a week ahead becomes now
			// plus one day.
			this.nextCheck = ((dateTime > t) ? t : dateTime);
			this.latestVersion = version;
			// Once the values are saved to the store, the file is deleted so later loads use the
			// store.
			if (File.Exists(path) && this.Save())
			{
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			Logger.j(StringTable.bj(53813) + ex.Message);
		}
	}

	private bool Save()
	{
		// A null version becomes an empty string, which LoadState turns back into null.
		return this.store.SetValues(3, new string[]
		{
			this.nextCheck.Ticks.ToString(CultureInfo.InvariantCulture),
			this.latestVersion + string.Empty
		});
	}

	private static readonly Lazy<UpdateChecker3> instance = new Lazy<UpdateChecker3>(() => new UpdateChecker3(SettingsStore.Instance, null, Path.Combine(ServiceSettings2.Instance.FolderPath, StringTable.bj(53853) + BuildInfo.Channel + StringTable.bj(53872))));

	private readonly object syncRoot = new object();

	private readonly SettingsStore store;

	private readonly Func<DateTime> clock;

	private DateTime nextCheck;

	private Version latestVersion;

	private HashSet<Action<Version>> pending;
}
