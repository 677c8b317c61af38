sealed class GroupLookupSetting : au {

	public override string Name {
		get {
			return Strings.a( 23563 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23552 ) + Serializer.b + Strings.a( 23581 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 23571 ), jg.b.d ) };
		}
	}

	protected override string ReadValue( jh target ) {
		return jg.b[target.ag];
	}

	protected override void WriteValue( jh target, string value ) {
		target.ag = jg.b[value];
	}

}
