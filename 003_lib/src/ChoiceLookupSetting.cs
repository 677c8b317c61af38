sealed class ChoiceLookupSetting : bh {

	public override string Name {
		get {
			return Strings.a( 22884 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 17712 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return a( Strings.a( 17775 ), true, Strings.a( 17751 ) );
		}
	}

	protected override string ReadValue( iy target ) {
		return LevelMap.a[target.z];
	}

	protected override void WriteValue( iy target, string value ) {
		target.z = LevelMap.a[value];
	}

}
