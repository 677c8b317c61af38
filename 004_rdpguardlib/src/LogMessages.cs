/*
 * Builds strings from the resource table, most of them by passing a text, and sometimes a detail,
 * through Compose, which fills one resource format string with a fixed resource string, the text,
 * AppInfo.b, AppInfo.l and the detail. The nested static classes only group these builders, and
 * several of them derive a string by appending a resource suffix to another member's result.
 * Properties recompute on every read, so each read takes AppInfo.b and AppInfo.l afresh, while the
 * static fields of Titles and Fallbacks are set once, when their class is first used.
 */
using System;
using System.Text;

public static class LogMessages
{
	/// <summary>
	/// Passes a null detail; string.Format writes a null argument as an empty string, so the detail
	/// placeholder, if the format has one, comes out blank.
	/// </summary>
	private static string Compose(string text)
	{
		return LogMessages.Compose(text, null);
	}

	private static string Compose(string text, string detail)
	{
		return string.Format(ResourceStringTable.GetString(26754), new object[]
		{
			ResourceStringTable.GetString(26723),
			text,
			AppInfo.b,
			AppInfo.l,
			detail
		});
	}

	public static string ConnectionError
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(26704));
		}
	}

	public static string TimeoutError
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(26714));
		}
	}

	/// <summary>
	/// Composing an empty text leaves only the fixed string, the AppInfo values and the blank
	/// detail in the format.
	/// </summary>
	public static string EmptyMessage
	{
		get
		{
			return LogMessages.Compose("");
		}
	}

	public static string UnknownError
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(26697));
		}
	}

	public static string InvalidInput
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(26659));
		}
	}

	/// <summary>
	/// Unlike its neighbours, this skips Compose and only puts a resource string in front of the
	/// text.
	/// </summary>
	public static string Prefixed(string text)
	{
		return ResourceStringTable.GetString(26626) + text;
	}

	public static string DuplicateError
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27115));
		}
	}

	public static string NotFoundError
	{
		get
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27074));
		}
	}

	public static string VersionInfo
	{
		get
		{
			// The detail is one of two resource strings, chosen by WindowsVersion.IsVistaOrLater
			// each time the property is read.
			return LogMessages.Compose(ResourceStringTable.GetString(27042), WindowsVersion.IsVistaOrLater ? ResourceStringTable.GetString(27019) : ResourceStringTable.GetString(27011));
		}
	}

	/// <summary>
	/// Uses only Major, Minor and Build, so Revision never appears, and a null version throws
	/// NullReferenceException when those properties are read.
	/// </summary>
	public static string FormatVersion(Version version)
	{
		return string.Format(ResourceStringTable.GetString(26999), new object[]
		{
			ResourceStringTable.GetString(26944),
			ResourceStringTable.GetString(26957).ToLowerInvariant(),
			version.Major,
			version.Minor,
			version.Build
		});
	}

	public static class DialogTexts
	{
		public static string Primary
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(26934));
			}
		}

		public static string Secondary
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(26920));
			}
		}
	}

	public static class ErrorMessages
	{
		/// <summary>
		/// The detail is itself a formatted string built from first, second and the long returned
		/// by AppInfo.q.ToBinary().
		/// </summary>
		public static string FormatPair(string first, string second)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(26886), string.Format(ResourceStringTable.GetString(27364), new object[]
			{
				first,
				second,
				AppInfo.q.ToBinary()
			}));
		}

		/// <summary>
		/// This builder and the ones after it put a fixed resource label in front of their argument
		/// and pass the result as the detail; a null argument concatenates as an empty string.
		/// </summary>
		public static string FormatDetail(string first, string second)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27358), ResourceStringTable.GetString(27326) + first + ResourceStringTable.GetString(27301) + second);
		}

		public static string FormatItem(string item)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27308), ResourceStringTable.GetString(27275) + item);
		}

		public static string FormatTarget(string target)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27250), ResourceStringTable.GetString(27246) + target);
		}

		public static string FormatSource(string source)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27221), ResourceStringTable.GetString(27203) + source);
		}

		public static string ReadOnlyNotice
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27207));
			}
		}

		public static string ClosedNotice
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27190));
			}
		}

		public static string FormatKey(string key)
		{
			return LogMessages.Compose(ResourceStringTable.GetString(27174), ResourceStringTable.GetString(27161) + key);
		}
	}

	public static class StatusMessages
	{
		public static string TitleText
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27142));
			}
		}

		public static string HelpLink
		{
			get
			{
				// One of the few builders that pass both a text and a detail, here both plain
				// resource strings.
				return LogMessages.Compose(ResourceStringTable.GetString(27619), ResourceStringTable.GetString(27574));
			}
		}

		public static string ApplyLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27566));
			}
		}

		public static string CancelLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27505));
			}
		}

		public static string OkLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27477));
			}
		}

		public static string CloseLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27443));
			}
		}

		public static string SaveLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27409));
			}
		}

		public static string DeleteLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27403));
			}
		}

		public static string OpenLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27856));
			}
		}

		public static string AboutLink
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27855), ResourceStringTable.GetString(27822));
			}
		}

		public static string ResetLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27802));
			}
		}

		public static string PrintLabel
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27752));
			}
		}

		public static string ExportLink
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27726), ResourceStringTable.GetString(27664));
			}
		}
	}

	public static class BaseFolders
	{
		public static string BaseFolder
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27675));
			}
		}

		public static string LogFolder
		{
			get
			{
				// The suffix is added after Compose, so it follows the whole composed string; the
				// derived members of FilePaths and FileNames work the same way.
				return BaseFolders.BaseFolder + ResourceStringTable.GetString(27658);
			}
		}

		public static string CacheFolder
		{
			get
			{
				return BaseFolders.BaseFolder + ResourceStringTable.GetString(28135);
			}
		}
	}

	public static class FilePaths
	{
		public static string RootPath
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(28120));
			}
		}

		public static string ConfigPath
		{
			get
			{
				return FilePaths.RootPath + ResourceStringTable.GetString(28108);
			}
		}

		public static string DataPath
		{
			get
			{
				return FilePaths.RootPath + ResourceStringTable.GetString(28095);
			}
		}

		public static string BackupPath
		{
			get
			{
				return FilePaths.RootPath + ResourceStringTable.GetString(28051);
			}
		}
	}

	public static class FileNames
	{
		public static string BaseName
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(28035));
			}
		}

		public static string LogFileName
		{
			get
			{
				return FileNames.BaseName + ResourceStringTable.GetString(28021);
			}
		}

		public static string ConfigFileName
		{
			get
			{
				return FileNames.BaseName + ResourceStringTable.GetString(28006);
			}
		}
	}

	public static class Labels
	{
		public static string HeaderText
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27992));
			}
		}

		public static string FooterText
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(27960));
			}
		}
	}

	public static class Titles
	{
		/// <summary>
		/// Read from the resource table once, when Titles is first used.
		/// </summary>
		public static string StartupPath = ResourceStringTable.GetString(27910);

		public static string LogFilePath
		{
			get
			{
				// Here the suffix is joined before Compose, so it ends up inside the text
				// placeholder rather than after the composed string.
				return LogMessages.Compose(Titles.StartupPath + ResourceStringTable.GetString(27924));
			}
		}
	}

	public static class Fallbacks
	{
		public static string FirstValue;

		public static string SecondValue;

		public static string ThirdValue;

		public static string DefaultText
		{
			get
			{
				return LogMessages.Compose(ResourceStringTable.GetString(28407));
			}
		}

		public static string ExtendedText
		{
			get
			{
				return Fallbacks.DefaultText + ResourceStringTable.GetString(28395);
			}
		}

		public static string WrappedText
		{
			get
			{
				return LogMessages.Compose(Fallbacks.ThirdValue + ResourceStringTable.GetString(28377));
			}
		}

		/// <summary>
		/// Runs once, before any member of Fallbacks is used, so WrappedText always finds
		/// ThirdValue already set; FirstValue and SecondValue keep the DefaultText result from that
		/// moment, while DefaultText and ExtendedText are recomposed on every read.
		/// </summary>
		static Fallbacks()
		{
			Fallbacks.FirstValue = Fallbacks.DefaultText + ResourceStringTable.GetString(28363);
			Fallbacks.SecondValue = Fallbacks.DefaultText + ResourceStringTable.GetString(28329);
			Fallbacks.ThirdValue = ResourceStringTable.GetString(28316);
		}
	}
}
