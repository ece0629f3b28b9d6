/*
 * Metadata constants for the extension. Name, Description and Version feed the package's
 * InstalledProductRegistration attribute; the remaining constants describe the extension.
 */
namespace VSIX2022
{
    internal sealed class Vsix
    {
        public const string Id = "SolmeriaSolutions.0032d6ff-75e2-4562-9c7d-ee1909580e0e";
        public const string Name = "Solmeria Attach 2022";
        public const string Description = "Auto-attach to new processes as they are created.";
        public const string Language = "en-US";
        public const string Version = "1.5.2.477";
        public const string Author = "Solmeria Solutions";
        public const string Tags = "";
    }
}
