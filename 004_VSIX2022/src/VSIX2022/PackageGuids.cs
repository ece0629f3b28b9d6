/*
 * Holds the package GUID, as a string for the Guid attribute and as a Guid value, plus the image
 * set GUID.
 */
using System;

namespace VSIX2022
{
    internal sealed class PackageGuids
    {
        public const string VSIX2022String = "47f4d502-33c2-48f1-9ea8-a4425a8ebca3";
        public static Guid VSIX2022 = new Guid(VSIX2022String);

        public const string guidImagesString = "37570ff7-8da9-42d4-92bb-71b15cf07979";
        public static Guid guidImages = new Guid(guidImagesString);
    }
}
