using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ProcessCommand : f
{
    public override ushort Priority => 5;

    public override string Title => "stop";

    protected override string Description => "v";

    protected override hc[] Options => new hc[3]
    {
        new hc("v", "Running/Stopped"),
        new hc("r", "Restart"),
        new hc("t", "Stop timeout (ms)")
    };

    public override void Execute(string[] a)
    {
        my myVar = new my
        {
            arh = a[2],
            ari = a[3],
            c = a[4],
            d = this.a().d
        };
        using (ip ip = new ip(null))
        {
            void HandleStarted(object sender, na e)
            {
                ip.b(delegate
                {
                    Console.WriteLine(e.a);
                }, false);
            }

            void HandleFinished(object sender, nb e)
            {
                ip.b(delegate
                {
                    if (!e.a)
                    {
                        throw new InvalidOperationException("Service is stopped.");
                    }

                    Console.WriteLine("Service is running.");
                }, true);
            }

            Tracer.alu += HandleStarted;
            Tracer.alv += HandleFinished;
            try
            {
                Tracer.r(myVar);
                ip.c(120000);
            }
            finally
            {
                Tracer.alu -= HandleStarted;
                Tracer.alv -= HandleFinished;
            }
        }
    }
}

internal sealed class ItemLookup : ha
{
    public override string Title => "rdp";

    public override hb[] Commands => new hb[9]
    {
        new MetadataCommand(),
        new SourceMappingCommand(),
        new ItemMappingCommand(),
        new FilterCommand(),
        new ItemCreationCommand(),
        new DictionaryCommand(),
        new z(),
        new am(),
        new ArgumentCheckCommand()
    };

    public static void ValidateNonEmpty(string a)
    {
        if (!string.IsNullOrWhiteSpace(a) && "~" != a)
        {
            return;
        }

        throw new ArgumentException("Cannot use generated RDP file identifier '~'.");
    }

    public static jo FindSingle(string a, jo[] b)
    {
        ValidateNonEmpty(a);
        jo val = b.SingleOrDefault(item => item.e == a);
        if (val != null)
        {
            return val;
        }

        throw new ArgumentException("No such file entry:'" + a + "'");
    }
}

internal sealed class MetadataCommand : l
{
    public override ushort Priority => 3;

    public override string Title => "ls";

    protected override string Description => "p";

    protected override hc[] Options => new hc[1]
    {
        base.e
    };

    public override void Execute(string[] a)
    {
        ThreadUtil.a(10000);
        using (ip ip = new ip(null))
        {
            Action<bool> handleToggle = delegate (bool changed)
            {
                ip.b(delegate
                {
                    if (changed)
                    {
                        hl.b("File changed.");
                    }
                }, true);
            };
            Tracer.a += handleToggle;
            try
            {
                Tracer.ae();
                ip.c(30000);
            }
            finally
            {
                Tracer.a -= handleToggle;
            }

            new k
            {
                akk = false,
                akl = delegate (object sender, jp e)
                {
                    if (this.a(a[2], e.ann, out jo[] items))
                    {
                        @or.a(items, delegate (jo item)
                        {
                            Console.WriteLine(FormatItem(item));
                        });
                    }
                }
            }.ad();
        }
    }

    private string FormatItem(jo a)
    {
        Dictionary<string, object> dictionary = a.c(false);
        ka ka;
        if ((ka = a.anl.anr as ka) != null)
        {
            ((Dictionary<string, object>)((Dictionary<string, object>)dictionary["full address"])["scope id"])["binary"] = $"{new hn(ka.ans).f_}";
        }

        return pc.a<object>(dictionary, 0, false, pv.a(28787), null, false);
    }
}

internal sealed class SourceMappingCommand : l
{
    public override ushort Priority => 5;

    public override string Title => "add";

    public override bool AllowsOverwrite => true;

    protected override string Description => "u";

    protected override hc[] Options => new hc[3]
    {
        new hc("c", "Resource display name")
        {
            e = aad.d.ToDictionary(GetHostName, GetHostDescription),
            f = false
        },
        new hc("C", "Resource host connection")
        {
            e = aaf.d.ToDictionary(GetPortName, GetPortDescription),
            f = false
        },
        base.f
    };

    public override void Execute(string[] a)
    {
        jo entry = new jo
        {
            anl = jq.c(aad[a[2]], null),
            anm = kh.a(aaf[a[3]])
        };
        this.b(entry, io.a(a[4], null), false);
        new k
        {
            akk = true,
            akl = delegate (object sender, jp e)
            {
                jo[] existing = e.ann;
                jo[] updated = new jo[1 + existing.Length];
                int index = 0;
                foreach (jo item in existing)
                {
                    updated[index] = item;
                    index++;
                }

                updated[index] = entry;
                Tracer.af(updated, null);
            },
            akm = delegate (object sender, jp e)
            {
                Console.WriteLine(entry.e ?? "");
            }
        }.ad();
    }

    private string GetHostName(ke a)
    {
        return aad[a];
    }

    private string GetHostDescription(ke a)
    {
        return aac[a];
    }

    private string GetPortName(kj a)
    {
        return aaf[a];
    }

    private string GetPortDescription(kj a)
    {
        return aae[a];
    }
}

internal sealed class ItemMappingCommand : l
{
    public override ushort Priority => 4;

    public override string Title => "edit";

    public override bool AllowsOverwrite => true;

    protected override string Description => "y";

    protected override hc[] Options
    {
        get
        {
            hc hc = base.f;
            Dictionary<string, string> dictionary = hc.e;
            dictionary[pv.a(25235)] = dictionary[pv.a(25235)] + pv.a(25258);
            dictionary["host"] = string.Join("|", aad.e);
            dictionary["port"] = string.Join("|", aaf.e);
            hc.c += " Use '~' to clear.";
            return new hc[2]
            {
                base.e,
                hc
            };
        }
    }

    public override void Execute(string[] a)
    {
        new k
        {
            akk = true,
            akl = delegate (object sender, jp e)
            {
                Tracer.af(MapItems(a[2], e.ann, a[3]), e.ano);
            }
        }.ad();
    }

    public jo[] MapItems(string a, jo[] b, string c)
    {
        Dictionary<string, string> changes = io.a(c, null);
        if (!this.a(a, b, out jo[] selected))
        {
            throw new ArgumentException("Selection was empty");
        }

        Dictionary<string, jo> mapped = selected.ToDictionary(item => item.e, item => ApplyMapping(item, changes));
        return b.Select(item => mapped.TryGetValue(item.e, out jo target) ? target : item).ToArray();
    }

    private jo ApplyMapping(jo a, Dictionary<string, string> b)
    {
        ke val = b.TryGetValue("host", out string key) ? aad[key] : a.anl.x;
        kj val2 = b.TryGetValue("port", out string key2) ? aaf[key2] : a.anm.z;
        if (val == ke.g)
        {
            throw new ArgumentException("\n  Hostname to be invalid. Valid names are:" + string.Join("\n    - ", aad.e));
        }

        if (val2 == kj.f)
        {
            throw new ArgumentException("\n  Port to be invalid. Valid names are:" + string.Join("\n    - ", aaf.e));
        }

        if (val2 == kj.d && val != default(ke))
        {
            throw new ArgumentException("No hostname specified for RDPID connection.");
        }

        jo val3 = jo.b(a.a());
        if (val != a.anl.x)
        {
            val3.anl = jq.c(val, null);
        }

        if (val2 != a.anm.z)
        {
            val3.anm = kh.a(val2);
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string>(b, StringComparer.OrdinalIgnoreCase);
        dictionary.Remove("host");
        dictionary.Remove("port");
        this.b(val3, dictionary, val2 != a.anm.z);
        return val3;
    }
}

internal sealed class FilterCommand : l
{
    public override ushort Priority => 3;

    public override string Title => "yes";

    public override bool AllowsOverwrite => true;

    protected override string Description => "yy";

    protected override hc[] Options => new hc[1]
    {
        base.e
    };

    public override void Execute(string[] a)
    {
        new k
        {
            akk = true,
            akl = delegate (object sender, jp e)
            {
                if (a[2] != "*")
                {
                    ItemLookup.FindSingle(a[2], e.ann);
                }

                Tracer.af(e.ann.Where(item => pv.a(30026) != a[2] && item.e != a[2]).ToArray(), null);
            }
        }.ad();
    }
}

internal sealed class ItemCreationCommand : ib<jo>
{
    public override bool AllowsOverwrite => true;

    protected override ha HandlerChain => new ItemLookup();

    protected override id[] Steps => new id[2]
    {
        id.a,
        id.b
    };

    public override void Execute(string[] a)
    {
        if (this.a(a, out var parsed, out var selector))
        {
            new k
            {
                akk = true,
                akl = delegate (object sender, jp e)
                {
                    Tracer.af(this.a(selector, parsed), null);
                }
            }.ad();
        }
    }

    protected override jo CreateItem(Dictionary<string, object> a)
    {
        return jo.d(a);
    }
}

internal sealed class DictionaryCommand : ia<jo>
{
    protected override ha HandlerChain => new ItemLookup();

    protected override id[] Steps => new id[2]
    {
        id.a,
        id.b
    };

    public override void Execute(string[] a)
    {
        if (this.a(a, out var parsed, out var selector))
        {
            new k
            {
                akk = false,
                akl = delegate (object sender, jp e)
                {
                    this.a(selector, parsed, e.ann);
                }
            }.ad();
        }
    }

    protected override Dictionary<string, object> ExtractDictionary(jo a)
    {
        return a.c(false);
    }
}

internal sealed class ArgumentCheckCommand : l
{
    public override string Title => "connect";

    public override ushort Priority => 3;

    public override bool AllowsOverwrite => true;

    protected override string Description => "Y";

    protected override hc[] Options => new hc[1]
    {
        new hc("w", "Connection modification string")
        {
            c = pv.a(31122),
            g = "rdp-string"
        }
    };

    public override bool CheckArguments(string[] a)
    {
        Environment.ExitCode = 1;
        if (!base.CheckArguments(a))
        {
            return false;
        }

        ItemLookup.ValidateNonEmpty(a[2]);
        return true;
    }

    public override void Execute(string[] a)
    {
        Environment.ExitCode = 1;
        ItemLookup.ValidateNonEmpty(a[2]);
        ThreadUtil.a(10000);
        kh val2 = this.a(a[2], 120000);
        if (((od)val2).a)
        {
            Console.WriteLine("Cannot connect to running service. Please start the service.");
            Environment.ExitCode = 0;
            return;
        }

        hl.b(pv.a(32461));
        if (!string.IsNullOrEmpty(val2.u))
        {
            Console.WriteLine(pv.a(32398) + val2.u);
        }

        if (!string.IsNullOrEmpty(val2.v))
        {
            Console.WriteLine(pv.a(32402) + val2.v);
        }
    }
}
