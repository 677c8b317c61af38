using System;

sealed class PathEscapeSetting : bv {

	public override string Name {
		get {
			return Strings.a( 23400 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23423 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 23477 ), Strings.a( 23523 ) ) };
		}
	}

	protected override string ReadValue( jn target ) {
		return target.an;
	}

	public override string FormatValue( SettingTarget target ) {
		return ( ( jn ) target ).an.Replace( Strings.a( 18421 ), Strings.a( 17967 ) );
	}

	protected override void WriteValue( jn target, string value ) {
		target.an = value.
			Replace( Strings.a( 17960 ), Strings.a( 16921 ) ).
			Replace( Strings.a( 20165 ), Strings.a( 20160 ) ).
			Replace( Strings.a( 18548 ), Strings.a( 18547 ) );
	}

}
