using System;
using System.Threading;

sealed class EventLogCommand : LicenseTaskBase {

	public override ushort Order {
		get {
			return 2;
		}
	}

	public override string Name {
		get {
			return Strings.a( 17891 );
		}
	}

	public override void Execute( string[] args ) {
		AutoResetEvent signal = null;

		Bootstrapper.a();

		signal = new AutoResetEvent( false );

		Hub.bz += ( sender, e ) => {
			var state = e.a;
			if ( state.g ) {
				Console.WriteLine( Strings.a( 17883 ) );
				Hub.k();
			}

			if ( !state.g ) {
				if ( state.ahn == 0U ) {
					Console.WriteLine( Strings.a( 17470 ) );
				}

				if ( state.ahn > 0U ) {
					Console.WriteLine( System.String.Format( Strings.a( 17510 ), state.ahn ) );
				}

				signal.Set();
			}
		};

		Hub.cd += ( sender, e ) => {
			var count = e.a.c;

			if ( count == 0U ) {
				Console.WriteLine( Strings.a( 17479 ) );
			}

			if ( count > 0U ) {
				Console.WriteLine( System.String.Format( Strings.a( 17574 ), count ) );
			}

			signal.Set();
		};

		Hub.g();

		signal.WaitOne();
	}

}
