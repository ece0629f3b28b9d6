namespace ValraBex
{
    /// <summary>
    /// Holds only static text, and the private constructor keeps anyone from creating an instance.
    /// </summary>
    class Consts
    {
        private Consts() {}
        public static readonly string Title = Settings.DecodeString("Pmdta2 Ja Zxk6b W1aXGE.");
        public static readonly string NoSolution = Settings.DecodeString("IUd oGWxoZW5tY mh nIg..");
        public static readonly string NoCondition = Settings.DecodeString("R2 hnXg..");
    }
}
