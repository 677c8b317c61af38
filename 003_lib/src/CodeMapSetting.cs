using System;
using System.Collections.Generic;
using System.Linq;

sealed class CodeMapSetting : z {

	protected override Provider Serializer {
		get {
			return new bc();
		}
	}

	protected override int Priority {
		get {
			return 7;
		}
	}

	protected override System.Collections.Generic.Dictionary<string, string> LookupTable {
		get {
			return (
				from p in jk.b.d
				select new {
					u = jl.b[p].ToLower(),
					v = jk.b[p]
				} ).ToDictionary( a => a.u, a => a.v );
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return jk.b[( ( jm ) target ).u];
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( jm ) target ).u = jl.b[value];
	}

}
