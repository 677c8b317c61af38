using System;
using System.Linq;

sealed class AddItemCommand : ca {

	public override ushort Order {
		get {
			return 7;
		}
	}

	public override string Name {
		get {
			return Strings.a( 23175 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23198 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return yk.Select( p => new ConfigEntry( p.f, p.g ) ).ToArray();
		}
	}

	public override void Execute( string[] args ) {
		var item = new ia {
			aeo = args[2],
			aep = UInt16.Parse( args[3] ),
			aeq = LevelMap.a[args[4]],
			e = args[5],
			f = args[6]
		};

		new bz {
			acq = ( s, e ) => Hub.z( e.aer.Concat( new[] { item } ).ToArray() ),

			e = ( s, e ) => {
				var m = item.g;

				if ( m == null ) {
					m = "";
				}

				Console.WriteLine( m );
			}
		}.b();
	}

}
