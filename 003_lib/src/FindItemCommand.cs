using System.Linq;

sealed class FindItemCommand : ca {

	public override ushort Order {
		get {
			return 4;
		}
	}

	public override string Name {
		get {
			return Strings.a( 23264 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 18103 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 18861 ), Strings.a( 18890 ) ), new ConfigEntry( Strings.a( 18465 ), Strings.a( 19209 ) ) };
		}
	}

	public override void Execute( string[] args ) {
		var setters = new cd().a( args[3], true );

		new bz {
			acq = ( s, e ) => {
				var found = e.aer.FirstOrDefault( p => p.g == args[2] );

				if ( found == null ) {
					Logger.b( Strings.a( 23293 ) + args[2] + Strings.a( 23233 ) );
					return;
				}

				CollectionHelpers.a( setters, p => p.d( found, p.h ) );

				Hub.z( e.aer );
			}
		}.b();
	}

}
