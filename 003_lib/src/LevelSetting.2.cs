sealed class LevelSetting : bv {

	public override string Name {
		get {
			return Strings.a( 22690 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 22658 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return a( Strings.a( 22753 ), true, Strings.a( 22745 ) );
		}
	}

	protected override string ReadValue( jn target ) {
		return LevelMap.a[target.a];
	}

	protected override void WriteValue( jn target, string value ) {
		target.a = LevelMap.a[value];
	}

}
