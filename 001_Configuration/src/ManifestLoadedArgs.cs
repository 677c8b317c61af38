/*
 * Event arguments whose constructor parses the given text into a PackageManifest, replacing the
 * initializer's empty instance.
 */
using System;





namespace Configuration

{
    internal sealed class ManifestLoadedArgs : EventArgs

    {

        public ManifestLoadedArgs(string xml) { this.Manifest = PackageManifest.Load(xml); }



        public PackageManifest Manifest = new PackageManifest();

    }

}
