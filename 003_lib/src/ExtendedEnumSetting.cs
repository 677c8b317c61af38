sealed class ExtendedEnumSetting : ai {

	public override string Name {
		get {
			return Strings.a( 20712 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 21255 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return a( Strings.a( 21367 ), true, null );
		}
	}

	protected override string ReadValue( jp target ) {
		return LevelMap.a[target.afw];
	}

	protected override void WriteValue( jp target, string value ) {
		target.afw = LevelMap.a[value];
	}

}
