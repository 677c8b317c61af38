using System;
using System.Linq;

sealed class ShowItemsCommand : ca {

	public override ushort Order {
		get {
			return 3;
		}
	}

	public override string Name {
		get {
			return Strings.a( 23480 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23445 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 23158 ), Strings.a( 23157 ) ) };
		}
	}

	public override void Execute( string[] args ) {
		new bz {
			acp = false,
			acq = ( sender, e ) => {
				var items = e.aer;

				if ( Strings.a( 23160 ) != args[2] ) {
					items = items.Where( p => p.g == args[2] ).ToArray();
				}

				if ( CollectionHelpers.c( items ) ) {
					Console.WriteLine( Strings.a( 23124 ) );
				} else {
					CollectionHelpers.a( items, p => Console.WriteLine( Formatter2.t<object>( p.c(), 0, true, Strings.a( 23162 ), null, false ) ) );
				}
			}
		}.b();
	}

}
