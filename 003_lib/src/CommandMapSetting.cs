using System;
using System.Collections.Generic;
using System.Linq;

sealed class CommandMapSetting : z {

	protected override Provider Serializer {
		get {
			return new bs();
		}
	}

	protected override int Priority {
		get {
			return 3;
		}
	}

	protected override Dictionary<string, string> LookupTable {
		get {
			return (
				from p in iv.b.d
				select new {
					u = iw.b[p].ToLower(),
					v = iv.b[p]
				} ).ToDictionary( a => a.u, a => a.v );
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return iv.b[( ( ix ) target ).u];
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( ix ) target ).u = iw.b[value];
	}

}
