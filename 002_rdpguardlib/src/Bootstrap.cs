/*
 * Migrates settings stored in older layouts into the shared ServiceSettings2.Instance when the
 * library starts. Run calls four nested loaders in a fixed order: ComponentLoader for the v2 data,
 * then the loaders for v3, v4 and v5. Each loader asks a reader or parser for a value, assigns it
 * to one property of the shared instance and calls Save only when something was found. Every
 * loader logs an exception with Logger.j and then rethrows it, so a failure stops Run and the
 * later loaders never run.
 */
using System;

internal static class Bootstrap
{
	public static void Run()
	{
		// The order matters only for failures: an exception thrown here skips the v3, v4 and v5
		// steps below.
		Bootstrap.ComponentLoader.LoadComponents();
		Bootstrap.SettingsLoader.LoadSettings();
		Bootstrap.ProfileLoader.LoadProfile();
		Bootstrap.SessionLoader.LoadSession();
	}

	/// <summary>
	/// Adds the "Plugins: " prefix so that all migration messages share one tag before they reach
	/// Logger.i.
	/// </summary>
	private static void Log(string message)
	{
		Logger.i("Plugins: " + message);
	}

	private static class SessionLoader
	{
		public static void LoadSession()
		{
			try
			{
				CodeHelper session;
				// When TryGetCacheOptions returns false, nothing is assigned and Save is not
				// called, so the stored settings stay as they were.
				if (new SessionReader().TryGetCacheOptions(out session))
				{
					Bootstrap.Log("v5 plugin found");
					ServiceSettings2.Instance.Entries = session;
					ServiceSettings2.Instance.Save();
					Bootstrap.Log(StringTable.bj(56958));
				}
			}
			catch (Exception ex)
			{
				Logger.j(string.Format("Plugins: issue while loading v5 plugins\r\n{0}", ex));
				// The bare throw keeps the original stack trace and passes the error on to Run's
				// caller.
				throw;
			}
		}
	}

	private static class ProfileLoader
	{
		public static void LoadProfile()
		{
			try
			{
				ProfileInfo profile;
				if (new ProfileReader().TryGetProxySettings(out profile))
				{
					Bootstrap.Log("v4 plugin found");
					ServiceSettings2.Instance.Reference = profile;
					ServiceSettings2.Instance.Save();
					Bootstrap.Log(StringTable.bj(56795));
				}
			}
			catch (Exception ex)
			{
				Logger.j(string.Format("Plugins: issue while loading v4 plugins\r\n{0}", ex));
				throw;
			}
		}
	}

	private static class SettingsLoader
	{
		public static void LoadSettings()
		{
			try
			{
				GeoIpConfig database;
				if (new GeoIpDatabaseManager().TryTakeDatabase(out database))
				{
					Bootstrap.Log("v3 plugin found");
					ServiceSettings2.Instance.CurrentPage = database;
					ServiceSettings2.Instance.Save();
					Bootstrap.Log(StringTable.bj(56028));
				}
			}
			catch (Exception ex)
			{
				Logger.j(string.Format("Plugins: issue while loading v3 plugins\r\n{0}", ex));
				throw;
			}
		}
	}

	private static class ComponentLoader
	{
		/// <summary>
		/// True as soon as any one of twelve stored text values (Policy and the Option slots)
		/// parses. The nested ifs stop at the first success and try the parsers in the same order
		/// LoadComponents uses.
		/// </summary>
		private static bool HasLegacySettings
		{
			get
			{
				ServiceSettings serviceSettings;
				if (!PageEntryParser.TryParsePage(ServiceSettings2.Instance.Policy.h, out serviceSettings))
				{
					FlagSettings flagSettings;
					if (!SessionEntryParser.TryParseSession(ServiceSettings2.Instance.Option0.h, out flagSettings))
					{
						FilterSettings filterSettings;
						if (!SettingsEntryParser.TryParseSettings(ServiceSettings2.Instance.Option1.h, out filterSettings))
						{
							ItemOptions itemOptions;
							if (!ItemEntryParser.TryParseItem(ServiceSettings2.Instance.Option2.h, out itemOptions))
							{
								ClientSettings clientSettings;
								if (!SettingsParser.TryParseSettings(ServiceSettings2.Instance.Option3.h, out clientSettings))
								{
									TrackerSettings trackerSettings;
									if (!ExtendedProfileParser.TryParseExtendedProfile(ServiceSettings2.Instance.Option4.h, out trackerSettings))
									{
										KeymapSnapshot keymapSnapshot;
										if (!ListEntryParser.TryParseList(ServiceSettings2.Instance.Option5.h, out keymapSnapshot))
										{
											ProviderState providerState;
											if (!PageSettingsReader.TryParse(ServiceSettings2.Instance.Option6.h, out providerState))
											{
												ScanSettings scanSettings;
												if (!PageOptionsReader.TryParse(ServiceSettings2.Instance.Option7.h, out scanSettings))
												{
													EmptyState emptyState;
													if (!ViewOptionsReader.TryParse(ServiceSettings2.Instance.Option8.h, out emptyState))
													{
														DetailRecord detailRecord;
														if (!DetailParser.TryParseDetails(ServiceSettings2.Instance.Option10.h, out detailRecord))
														{
															SipTransport sipTransport;
															// Runs only when all eleven earlier parsers failed,
															// so its result decides the whole property.
															return ProfileParser.TryParseProfile(ServiceSettings2.Instance.Option11.h, out sipTransport);
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// Reached only when one of the earlier parsers succeeded.
				return true;
			}
		}

		public static void LoadComponents()
		{
			try
			{
				// When nothing parses, the method returns without calling Save or logging.
				if (!Bootstrap.ComponentLoader.HasLegacySettings)
				{
					return;
				}

				Bootstrap.Log("v2 plugins found");
				ServiceSettings serviceSettings;
				// Each source is parsed again here, on its own. A slot that fails to parse leaves
				// its target property unchanged; readers such as PageOptionsReader return false
				// for a null or empty string.
				if (PageEntryParser.TryParsePage(ServiceSettings2.Instance.Policy.h, out serviceSettings))
				{
					ServiceSettings2.Instance.Strategy = serviceSettings;
				}

				FlagSettings flagSettings;
				if (SessionEntryParser.TryParseSession(ServiceSettings2.Instance.Option0.h, out flagSettings))
				{
					ServiceSettings2.Instance.Mode = flagSettings;
				}

				FilterSettings filterSettings;
				if (SettingsEntryParser.TryParseSettings(ServiceSettings2.Instance.Option1.h, out filterSettings))
				{
					ServiceSettings2.Instance.Profile = filterSettings;
				}

				ItemOptions itemOptions;
				if (ItemEntryParser.TryParseItem(ServiceSettings2.Instance.Option2.h, out itemOptions))
				{
					ServiceSettings2.Instance.Limit = itemOptions;
				}

				ClientSettings clientSettings;
				if (SettingsParser.TryParseSettings(ServiceSettings2.Instance.Option3.h, out clientSettings))
				{
					ServiceSettings2.Instance.Threshold = clientSettings;
				}

				TrackerSettings trackerSettings;
				if (ExtendedProfileParser.TryParseExtendedProfile(ServiceSettings2.Instance.Option4.h, out trackerSettings))
				{
					ServiceSettings2.Instance.Target = trackerSettings;
				}

				KeymapSnapshot keymapSnapshot;
				if (ListEntryParser.TryParseList(ServiceSettings2.Instance.Option5.h, out keymapSnapshot))
				{
					ServiceSettings2.Instance.Owner = keymapSnapshot;
				}

				ProviderState providerState;
				if (PageSettingsReader.TryParse(ServiceSettings2.Instance.Option6.h, out providerState))
				{
					ServiceSettings2.Instance.Quota = providerState;
				}

				ScanSettings scanSettings;
				if (PageOptionsReader.TryParse(ServiceSettings2.Instance.Option7.h, out scanSettings))
				{
					ServiceSettings2.Instance.Backoff = scanSettings;
				}

				EmptyState emptyState;
				if (ViewOptionsReader.TryParse(ServiceSettings2.Instance.Option8.h, out emptyState))
				{
					ServiceSettings2.Instance.Retry = emptyState;
				}

				DetailRecord detailRecord;
				if (DetailParser.TryParseDetails(ServiceSettings2.Instance.Option10.h, out detailRecord))
				{
					ServiceSettings2.Instance.Tracker = detailRecord;
				}

				SipTransport sipTransport;
				if (ProfileParser.TryParseProfile(ServiceSettings2.Instance.Option11.h, out sipTransport))
				{
					ServiceSettings2.Instance.Counter = sipTransport;
				}

				// Save runs once, after all assignments, and only after HasLegacySettings has
				// found at least one value that parses.
				ServiceSettings2.Instance.Save();
				Bootstrap.Log(StringTable.bj(56178));
			}
			catch (Exception ex)
			{
				Logger.j(string.Format("Plugins: issue while loading v2 plugins\r\n{0}", ex));
				throw;
			}
		}
	}
}
