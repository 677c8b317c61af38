using System;

sealed class StringListSetting : aq {

	public override string Name {
		get {
			return Strings.a( 23914 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23924 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] {
				new ConfigEntry( Strings.a( 23972 ), Strings.a( 23988 ) ) { c = Strings.a( 24062 ) }
			};
		}
	}

	protected override string ReadValue( jd target ) {
		return !CollectionHelpers.c( target.ad ) ? String.Join( Strings.a( 23602 ), target.ad ) : String.Empty;
	}

	protected override void WriteValue( jd target, string value ) {
		target.ad = ArgumentParser.h( value );
	}

}
