using System;
using System.Collections.Generic;
using System.Linq;

sealed class ListChoiceSetting : ai {

	public override string Name {
		get {
			return Strings.a( 20657 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 20684 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new ConfigEntry[] {
				new ConfigEntry( Strings.a( 21288 ), Strings.a( 21199 ) ) {
					e = new Dictionary<string, string> { { Strings.a( 23871 ), Strings.a( 23864 ) } }
				}
			};
		}
	}

	protected override string ReadValue( jp target ) {
		return !target.i ? target.w.FirstOrDefault() : Strings.a( 23931 );
	}

	protected override void WriteValue( jp target, string value ) {
		if ( System.String.IsNullOrEmpty( value ) ) {
			throw new ArgumentException( Strings.a( 23890 ) );
		}

		target.i = ( value == Strings.a( 23995 ) );
		target.w = new[] { ( value == Strings.a( 23995 ) ) ? "" : value };
	}

}
