using System;

sealed class EscapedNameSetting : bh {

	public override string Name {
		get {
			return Strings.a( 22890 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23001 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] {
				new ConfigEntry( Strings.a( 22583 ), Strings.a( 23369 ) )
			};
		}
	}

	protected override string ReadValue( iy target ) {
		return target.a;
	}

	public override string FormatValue( SettingTarget target ) {
		return Strings.a( 23378 ) + ReadValue( target );
	}

	protected override void WriteValue( iy target, string value ) {
		target.afn = true;

		target.afo = value.
			Replace( Strings.a( 23471 ), Strings.a( 23463 ) ).
			Replace( Strings.a( 23458 ), Strings.a( 23457 ) ).
			Replace( Strings.a( 23487 ), Strings.a( 23482 ) );
	}

}
