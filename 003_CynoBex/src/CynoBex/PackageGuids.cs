/*
 * Holds the package GUID string used by ValraBexPackage's Guid attribute.
 */
namespace CynoBex
{
    static class PackageGuids
    {
        /// <summary>
        /// Kept const because attribute arguments require compile-time constants.
        /// </summary>
        public const string PackageGuidString = "6d4cffd3-22e0-4806-94a8-0dfa8cfc3417";
    }
}
