using System;
using System.Collections.Generic;

sealed class ConditionalTextSetting : au {

	public override string Name {
		get {
			return Strings.a( 23669 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23646 ) + Serializer.b + Strings.a( 23643 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 23720 ), Strings.a( 23713 ) + Serializer.b + Strings.a( 23690 ) ) {
				e = new Dictionary<string, string>{ { Strings.a( 23781 ), Strings.a( 23806 ) } }
			} };
		}
	}

	protected override string ReadValue( jh target ) {
		return !target.ah ? target.ai : Strings.a( 23772 );
	}

	protected override void WriteValue( jh target, string value ) {
		if ( System.String.IsNullOrEmpty( value ) ) {
			throw new ArgumentException( Strings.a( 22727 ) );
		}

		target.ah = ( value == Strings.a( 18184 ) );
		target.ai = ( value == Strings.a( 18184 ) ) ? "" : value;
	}

}
