using System.Collections.Generic;

sealed class BuildItemCommand : GenericListCommandBase<ia> {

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
			acq = ( s, e ) => Hub.z( base.a( options, values ) )
		}.b();
	}

	protected override ia CreateItem( Dictionary<string, object> values ) {
		return ia.d( values );
	}

}
