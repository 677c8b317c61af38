using System.Linq;

sealed class RemoveItemCommand : ca {

	public override ushort Order {
		get {
			return 3;
		}
	}

	public override string Name {
		get {
			return Strings.a( 23238 );
		}
	}

	protected override string Description {
		get {
			return Strings.a( 23252 );
		}
	}

	protected override ConfigEntry[] Entries {
		get {
			return new[] { new ConfigEntry( Strings.a( 17719 ), Strings.a( 18159 ) ) };
		}
	}

	public override void Execute( string[] args ) {
		new bz {
			acq = ( o, e ) => Hub.z( e.aer.Where( p => args[2] != Strings.a( 17714 ) && p.g != args[2] ).ToArray() )
		}.b();
	}

}
