namespace Configuration
{
    /// <summary>
    /// Exclusions of the general settings (ConnectionDialog): a switch and a list of values.
    /// </summary>
    internal sealed class ValueSet
    {
        public bool Enabled;

        public ushort[] Values = new ushort[0];
    }
}
