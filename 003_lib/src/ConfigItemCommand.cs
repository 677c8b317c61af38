using System.Collections.Generic;

sealed class ConfigItemCommand : GenericCommandBase<ia> {

	protected override Provider Serializer {
		get {
			return new by();
		}
	}

	public override void Execute( string[] args ) {

		if ( !base.a( args, out Dictionary<string, object> values, out ip options ) ) {
			return;
		}

		new bz {
			acp = false,
			acq = ( s, e ) => base.a( options, values, e.aer )
		}.b();
	}

	protected override Dictionary<string, object> ToValues( ia item ) {
		return item.c();
	}

}
