using System;

sealed class EscapedTextSetting : SettingBase {

	protected override Provider Serializer {
		get {
			return new an();
		}
	}

	protected override int Priority {
		get {
			return 9;
		}
	}

	public override string Name {
		get {
			return Strings.a( 21281 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 21307 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 24170 ), Strings.a( 24139 ) ) };
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return ( ( jw ) target ).a;
	}

	public override string FormatValue( SettingTarget target ) {
		return Strings.a( 22811 ) + ReadValue( target );
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( jw ) target ).agg = true;

		( ( jw ) target ).agh =
			value.
			Replace( Strings.a( 22804 ), Strings.a( 23171 ) ).
			Replace( Strings.a( 23272 ), Strings.a( 23271 ) ).
			Replace( Strings.a( 23269 ), Strings.a( 17481 ) );
	}

}
