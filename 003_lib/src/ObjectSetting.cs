sealed class ObjectSetting : SettingBase {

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

	public override string Name {
		get {
			return Strings.a( 24107 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 24119 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 22826 ), Strings.a( 22819 ) ) {
				e = jv.h
			} };
		}
	}

	public override string ReadValue( SettingTarget target ) {
		return ( ( ju ) target ).aq.c();
	}

	public override void WriteValue( SettingTarget target, string value ) {
		( ( ju ) target ).aq = jv.d( value );
	}

}
