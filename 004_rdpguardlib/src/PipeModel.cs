/*
 * Provides a lazily created, process-wide table that pairs PipeCommand values with display strings
 * from ResourceStringTable. It also provides event arguments that carry a PipeCommand and convert
 * it to and from its integer text.
 */
using System;
using System.Collections.Generic;

public class LevelNameRegistry : LabelMap<PipeCommand>
{
    private static readonly Lazy<LevelNameRegistry> lazyInstance = new Lazy<LevelNameRegistry>(() => new LevelNameRegistry());

    public static LevelNameRegistry Instance { get { return lazyInstance.Value; } }

    public static PipeCommand[] DefaultLevels = {
        PipeCommand.startRecord,
        PipeCommand.authAttempt
    };

    /// <summary>
    /// Only these five commands get labels here. PipeCommand.unknown is passed to the LabelMap base
    /// together with them.
    /// </summary>
    private LevelNameRegistry() : base(new Dictionary<PipeCommand, string>() {
                                                     { PipeCommand.startedServiceProcess, ResourceStringTable.GetString(25251) },
                                                     { PipeCommand.closeProtocol, ResourceStringTable.GetString(25257) },
                                                     { PipeCommand.authAttempt, ResourceStringTable.GetString(25263) },
                                                     { PipeCommand.bannedAddressRequest, ResourceStringTable.GetString(25237) },
                                                     { PipeCommand.startRecord, ResourceStringTable.GetString(25241) }
                }, PipeCommand.unknown){}
}

public class LevelEventArgs : EventArgs
{
    public PipeCommand Level = PipeCommand.unknown;

    public LevelEventArgs(PipeCommand command)
    {
        this.Level = command;
    }

    public string FormatLevelCode()
    {
        return ((int)this.Level).ToString();
    }

    /// <summary>
    /// A level with integer value 3 formats as "3", and ParseLevel("3") gives it back. int.Parse
    /// throws on non-numeric text, and numbers outside the enum's named values are cast without any
    /// check.
    /// </summary>
    public static LevelEventArgs ParseLevel(string data)
    {
        return new LevelEventArgs((PipeCommand)int.Parse(data));
    }
}
