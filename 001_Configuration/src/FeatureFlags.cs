namespace Configuration
{
    /// <summary>
    /// The seven switches of OptionsWindow, in the order of its check boxes.
    /// </summary>
    internal sealed class FeatureFlags
    {
        public bool FlagA;
        public bool FlagB;
        public bool FlagC;
        public bool FlagD;
        public bool FlagE;
        public bool FlagF;
        public bool FlagG;
    }
}
