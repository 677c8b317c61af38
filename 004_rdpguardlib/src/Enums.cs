/// <summary>
/// Level of a log record; the keys of LevelNameRegistry.
/// </summary>
public enum PipeCommand
{
    unknown,
    startedServiceProcess,
    closeProtocol,
    authAttempt,
    bannedAddressRequest,
    startRecord
}

/// <summary>
/// Kind of a log entry; e is the fallback for an unknown label.
/// </summary>
public enum co
{
    a,
    b,
    c,
    d,
    e
}

/// <summary>
/// Mode kept in RuntimeSettings; d is the fallback of LevelRegistry.
/// </summary>
public enum cs
{
    a,
    b,
    c,
    d
}

/// <summary>
/// Where a settings store lives: a under the user's application data, b under the common one.
/// </summary>
public enum cu
{
    a,
    b
}

public enum LabelKind
{
    Unknown,
    First,
    Second,
    Third
}

public enum ErrorKind
{
    a,
    b,
    c,
    d,
    e,
    f,
    g,
    h,
    i
}

/// <summary>
/// State of an item; a is the default state, new items start at b.
/// </summary>
public enum de
{
    a,
    b
}

public enum SmtpConnectionType
{
    Unknown,
    PlainText,
    PlainTextChecked,
    SSL_TLS,
    SSL_TLSChecked,
    StartTLS,
    StartTLSChecked,
    ImplicitTLS,
    ImplicitTLSChecked
}

public enum PopConnectionType
{
    Unknown,
    PlainText,
    PlainTextChecked,
    SSL_TLS,
    SSL_TLSChecked,
    StartTLS,
    StartTLSChecked,
    AutoDetect
}

public enum ImapConnectionType
{
    Unknown,
    PlainText,
    PlainTextChecked,
    SSL_TLS,
    SSL_TLSChecked,
    StartTLS,
    StartTLSChecked,
    AutoDetect
}

public enum LoginMode
{
    Unknown,
    Login,
    Plain
}

public enum EditionKind
{
    Unknown,
    Primary,
    Secondary
}

/// <summary>
/// Kind of a Setting; its values are looked up as PipeCommand levels.
/// </summary>
public enum DisplayKind
{
    Default
}

/// <summary>
/// How an engine finds failed logins: by watching traffic on its ports or by reading a log.
/// </summary>
public enum MonitoringMethod
{
    Traffic,
    Log
}

public enum VersionState
{
    isWin32,
    isWin64Native
}
