using System;
using System.Linq;

sealed class IntListSetting : aq {

	public override string Name {
		get {
			return Strings.a( 21236 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23229 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 16994 ), Strings.a( 20190 ) + System.String.Join( Strings.a( 18747 ), jd.ab ) ) };
		}
	}

	protected override string ReadValue( jd target ) {
		return !CollectionHelpers.c( target.afs ) ? System.String.Join( Strings.a( 18742 ), target.afs ) : System.String.Empty;
	}

	protected override void WriteValue( jd target, string value ) {
		string[] texts = ArgumentParser.h( value );

		var rejects = ( from pp in texts
						where !System.Int32.TryParse( pp, out System.Int32 p ) || !jd.ab.Contains( p )
						select pp ).ToArray();

		if ( rejects.Any() ) {
			Logger.b( Strings.a( 18741 ) + System.String.Join( Strings.a( 18711 ), rejects ) + Strings.a( 18706 ) );
		}

		var numbers = ( from pp in texts
						where System.Int32.TryParse( pp, out System.Int32 p ) && jd.ab.Contains( p )
						select pp ).ToArray();

		if ( numbers.Any() ) {
			target.afs = numbers.Select( System.Int32.Parse ).ToArray();
		}
	}

}
