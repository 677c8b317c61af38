sealed class EnumLookupSetting : ai {

	public override string Name {
		get {
			return Strings.a( 20610 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 20997 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return a( Strings.a( 21118 ), true, Strings.a( 21158 ) );
		}
	}

	protected override string ReadValue( jp target ) {
		return LevelMap.a[target.z];
	}

	protected override void WriteValue( jp target, string value ) {
		target.z = LevelMap.a[value];
	}

}
