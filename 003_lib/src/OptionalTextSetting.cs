using System;
using System.Collections.Generic;
using System.Linq;

sealed class OptionalTextSetting : au {

	public override string Name {
		get {
			return Strings.a( 23656 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23621 ) + Serializer.b + Strings.a( 23769 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 24380 ), Strings.a( 24373 ) ) {
				e = new Dictionary<string, string>{ { Strings.a( 24430 ), Strings.a( 24206 ) } }
			} };
		}
	}

	protected override string ReadValue( jh target ) {
		return !target.i ? target.w.FirstOrDefault() : Strings.a( 24300 );
	}

	protected override void WriteValue( jh target, string value ) {
		if ( System.String.IsNullOrEmpty( value ) ) {
			throw new ArgumentException( Strings.a( 22535 ) );
		}

		target.i = ( value == Strings.a( 22553 ) );
		target.w = new[] { ( value == Strings.a( 22553 ) ) ? "" : value };
	}

}
