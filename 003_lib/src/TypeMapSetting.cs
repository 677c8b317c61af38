using System;
using System.Collections.Generic;
using System.Linq;

sealed class TypeMapSetting : z {

	protected override Provider Serializer {
		get {
			return new be();
		}
	}

	protected override int Priority {
		get {
			return 6;
		}
	}

	protected override System.Collections.Generic.Dictionary<string, string> LookupTable {
		get {
			return (
				from p in ja.b.d
				select new { u = jb.b[p].ToLower(), v = ja.b[p] }
				).ToDictionary( a => a.u, a => a.v );
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return ja.b[( ( jc ) target ).u];
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( jc ) target ).u = jb.b[value];
	}

}
