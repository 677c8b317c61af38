using System;
using System.Collections.Generic;
using System.Linq;

sealed class LowercaseMapSetting : z {

	protected override Provider Serializer {
		get {
			return new az();
		}
	}

	protected override int Priority {
		get {
			return 5;
		}
	}

	protected override System.Collections.Generic.Dictionary<string, string> LookupTable {
		get {
			return (
				from p in js.b.d
				select new {
					u = jt.b[p].ToLower(),
					v = js.b[p]
				} ).ToDictionary( a => a.u, a => a.v );
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return js.b[( ( ju ) target ).u];
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( ju ) target ).u = jt.b[value];
	}

}
