sealed class OptionalChoiceSetting : bh {

	public override string Name {
		get {
			return Strings.a( 22858 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 22955 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return a( Strings.a( 22939 ), true, null );
		}
	}

	protected override string ReadValue( iy target ) {
		return LevelMap.a[target.afp];
	}

	protected override void WriteValue( iy target, string value ) {
		target.afp = LevelMap.a[value];
	}

}
